/*
 * Values 0 to 4 match MembershipKind's numbers; Invited, Requested, Banned and None follow, so
 * None here is 8, not 0.
 */
namespace AccountServices.Models.Groups
{
    public enum SearchableRelationship
    {
        Admin = 0,
		Moderator = 1,
		Member = 2,
		Follower = 3,
		Observer = 4,
		Invited = 5,
		Requested = 6,
		Banned = 7,
		None = 8
    }
}
