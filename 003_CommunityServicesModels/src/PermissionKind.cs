/*
 * Enumerates permission levels from read through post management.
 */
namespace CommunityServices.Models
{
  public enum PermissionKind
  {
    Read,
    Reply,
    Post,
    ManagePost
  }
}
