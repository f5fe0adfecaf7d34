/*
 * Holds album names as a plain sequence of strings.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Metadata
{
	public sealed class DiscographyDto
	{
		public IEnumerable<string> Albums
		{
			get;
			set;
		}
	}
}
