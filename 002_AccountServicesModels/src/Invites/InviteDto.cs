/*
 * Describes an invite from one user to a group, addressed by account id, by UserDto or by email
 * address.
 */
using System;
using AccountServices.Models.Groups;
using AccountServices.Models.Memberships;
using AccountServices.Models.Users;

namespace AccountServices.Models.Invites
{
	public class InviteDto
	{
		public int? InviteId
		{
			get;
			set;
		}

		/// <summary>
		/// The inviter appears both as an id and as a UserDto; they are independent settable
		/// properties.
		/// </summary>
		public int? InvitedByUserId
		{
			get;
			set;
		}

		public UserDto InvitedByUser
		{
			get;
			set;
		}

		public int? AccountId
		{
			get;
			set;
		}

		public string UserEmail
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

		public string Message
		{
			get;
			set;
		}

		public MembershipKind? MembershipKind
		{
			get;
			set;
		}

		public DateTime? DateInvited
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable Guid, so it stays null when not set.
		/// </summary>
		public Guid? EmailInviteToken
		{
			get;
			set;
		}
	}
}
