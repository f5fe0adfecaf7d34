/*
 * Describes visibility: an account name, optional user, group, member, follower and observer
 * counts, and an Everyone flag.
 */
namespace CommunityServices.Models
{
  public sealed class VisibilityDto
  {
    #region properties

    public string AccountName { get; set; }

    public int? UserCount { get; set; }

    public int? GroupCount { get; set; }

    public int? MemberCount { get; set; }

    public int? FollowerCount { get; set; }

    public int? ObserverCount { get; set; }

    public bool Everyone { get; set; }
    #endregion
  }
}
