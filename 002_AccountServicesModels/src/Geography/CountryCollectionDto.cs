/*
 * Wraps a sequence of CountryDto items with no paging fields.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Geography
{
	public class CountryCollectionDto
	{
		public IEnumerable<CountryDto> Countries
		{
			get;
			set;
		}
	}
}
