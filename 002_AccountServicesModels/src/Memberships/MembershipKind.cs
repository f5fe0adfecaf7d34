/*
 * Membership roles numbered 0 to 4; Admin is 0, so it is the default.
 */
namespace AccountServices.Models.Memberships
{
    public enum MembershipKind
    {
        Admin = 0,
        Moderator = 1,
        Member = 2,
        Follower = 3,
        Observer = 4
    }
}
