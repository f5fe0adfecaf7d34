/*
 * Eleven boolean flags for actions on a group, each false when not set; Read through
 * ManageGroupInfo mirror MemberPermission names, except ManagePosts, which has no match there.
 */
namespace AccountServices.Models.Groups
{
	public class AvailableActionsDto
	{
		public bool Claim
		{
			get;
			set;
		}

		public bool Observe
		{
			get;
			set;
		}

		public bool Follow
		{
			get;
			set;
		}

		public bool Join
		{
			get;
			set;
		}

		public bool Read
		{
			get;
			set;
		}

		public bool Reply
		{
			get;
			set;
		}

		public bool Post
		{
			get;
			set;
		}

		public bool SeeMembers
		{
			get;
			set;
		}

		public bool ManagePosts
		{
			get;
			set;
		}

		public bool ManageMembers
		{
			get;
			set;
		}

		public bool ManageGroupInfo
		{
			get;
			set;
		}
	}
}
