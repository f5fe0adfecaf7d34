/*
 * Holds band member names as a plain sequence of strings.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Metadata
{
	public sealed class BandMembersDto
	{
		public IEnumerable<string> Members
		{
			get;
			set;
		}
	}
}
