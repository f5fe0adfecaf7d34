/*
 * Assigns one MemberPermission to each of four roles; a role left unset reads as None, value 0.
 */
namespace AccountServices.Models.Groups
{
	public class MemberPermissionSettingsDto
	{
		public MemberPermission Moderator
		{
			get;
			set;
		}

		public MemberPermission Member
		{
			get;
			set;
		}

		public MemberPermission Follower
		{
			get;
			set;
		}

		public MemberPermission Observer
		{
			get;
			set;
		}
	}
}
