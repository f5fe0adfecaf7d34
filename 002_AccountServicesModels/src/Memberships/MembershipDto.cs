/*
 * Records a user's membership of a group by GroupId, with kind and join date; every value-typed
 * field is nullable.
 */
using AccountServices.Models.Users;
using System;

namespace AccountServices.Models.Memberships
{
	public class MembershipDto
	{
		public int? MembershipId
		{
			get;
			set;
		}

		public int? GroupId
		{
			get;
			set;
		}

		public UserDto User
		{
			get;
			set;
		}

		public MembershipKind? Kind
		{
			get;
			set;
		}

		public DateTime? DateJoined
		{
			get;
			set;
		}
	}
}
