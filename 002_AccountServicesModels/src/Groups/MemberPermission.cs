/*
 * Permission levels numbered 0 to 6, with None at 0.
 */
namespace AccountServices.Models.Groups
{
	public enum MemberPermission
	{
		None = 0,
		Read = 1,
		Reply = 2,
		Post = 3,
		SeeMembers = 4,
		ManageMembers = 5,
		ManageGroupInfo = 6
	}
}
