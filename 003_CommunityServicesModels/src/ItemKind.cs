/*
 * Names the item types that reactions, replies and flags can refer to.
 */
namespace CommunityServices.Models
{
  public enum ItemKind
  {
    Comment,
    Reply,
    Note
  }
}
