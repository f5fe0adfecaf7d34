/*
 * Distinguishes whether an account is an individual user or a group.
 */
namespace CommunityServices.Models
{
  public enum AccountKind
  {
    User,
    Group
  }
}
