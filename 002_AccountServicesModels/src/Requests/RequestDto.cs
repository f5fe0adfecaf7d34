/*
 * Records a user's request concerning a group, with a requested MembershipKind and date; id, kind
 * and date are nullable.
 */
using AccountServices.Models.Groups;
using AccountServices.Models.Memberships;
using AccountServices.Models.Users;
using System;

namespace AccountServices.Models.Requests
{
	public class RequestDto
	{
		public int? RequestId
		{
			get;
			set;
		}

		public UserDto User
		{
			get;
			set;
		}

		public GroupDto Group
		{
			get;
			set;
		}

		public MembershipKind? MembershipKind
		{
			get;
			set;
		}

		public DateTime? DateRequested
		{
			get;
			set;
		}
	}
}
