/*
 * Pairs a RelationshipKind flag set with optional membership, invite and request records; the
 * flags can combine, so several references may be set together.
 */
using AccountServices.Models.Invites;
using AccountServices.Models.Memberships;
using AccountServices.Models.Requests;

namespace AccountServices.Models.Groups
{
	public class RelationshipDto
	{
		public RelationshipKind Kind
		{
			get;
			set;
		}

		public MembershipDto Membership
		{
			get;
			set;
		}

		public InviteDto Invite
		{
			get;
			set;
		}

		public RequestDto Request
		{
			get;
			set;
		}
	}
}
