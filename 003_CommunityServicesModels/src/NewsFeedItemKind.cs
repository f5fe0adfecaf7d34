/*
 * The content types of a news feed entry, matching NewsFeedItemDto properties.
 */
namespace CommunityServices.Models
{
  public enum NewsFeedItemKind
  {
    Comment,
    Document,
    Note,
    Bulletin
  }
}
