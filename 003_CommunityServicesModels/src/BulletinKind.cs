/*
 * Enumerates bulletin kinds; JoinGroup is the only member, with value 0.
 */
namespace CommunityServices.Models
{
  public enum BulletinKind
  {
    JoinGroup
  }
}
