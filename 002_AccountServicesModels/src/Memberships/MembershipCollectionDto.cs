/*
 * Page of memberships; Offset, Limit and Total are nullable, so a response may omit them.
 */
using System.Collections.Generic;

namespace AccountServices.Models.Memberships
{
	public class MembershipCollectionDto
	{
		public int? Offset
		{
			get;
			set;
		}

		public int? Limit
		{
			get;
			set;
		}

		public int? Total
		{
			get;
			set;
		}

		public IEnumerable<MembershipDto> Memberships
		{
			get;
			set;
		}
	}
}
