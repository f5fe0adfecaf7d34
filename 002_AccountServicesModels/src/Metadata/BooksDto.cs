/*
 * Collection is a public field, not a property, holding BookDto items.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Metadata
{
	public sealed class BooksDto
	{
		public IEnumerable<BookDto> Collection;
	}
}
