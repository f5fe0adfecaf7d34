/*
 * Holds author, title and a non-nullable DatePublished, which reads as DateTime.MinValue when
 * unset.
 */
using System;

namespace AccountServices.Models.Metadata
{
	public sealed class BookDto
	{
		public string Author
		{
			get;
			set;
		}

		public string Title
		{
			get;
			set;
		}

		public DateTime DatePublished
		{
			get;
			set;
		}
	}
}
