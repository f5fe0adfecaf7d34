/*
 * Sort keys for memberships; None, at 0, is the default.
 */
namespace AccountServices.Models.Memberships
{
	public enum MembershipSortKind
	{
		None,
		Alias,
		DateJoined,
		FriendlyName
	}
}
