/*
 * Enumerates comment content types, from plain comments to bulletins.
 */
namespace CommunityServices.Models
{
  public enum CommentKind
  {
    Comment,
    Scripture,
    RecommendedBook,
    Link,
    Video,
    Picture,
    Document,
    Note,
    BulletinJoinGroup
  }
}
