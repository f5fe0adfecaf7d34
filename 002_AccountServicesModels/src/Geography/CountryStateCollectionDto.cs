/*
 * Wraps a sequence of CountryStateDto items under the name States.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Geography
{
	public class CountryStateCollectionDto
	{
		public IEnumerable<CountryStateDto> States
		{
			get;
			set;
		}
	}
}
