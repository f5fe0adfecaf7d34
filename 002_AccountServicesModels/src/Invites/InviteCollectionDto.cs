/*
 * Page of invites with nullable Offset, Limit and Total, plus a MembershipKind and a Message at
 * collection level, separate from those on each InviteDto.
 */
using System.Collections.Generic;
using AccountServices.Models.Memberships;

namespace AccountServices.Models.Invites
{
	public class InviteCollectionDto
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

		public IEnumerable<InviteDto> Invites
		{
			get;
			set;
		}

		public MembershipKind? Kind
		{
			get;
			set;
		}

		public string Message
		{
			get;
			set;
		}
	}
}
