/*
 * One news feed entry: a NewsFeedItemKind plus one property for each of its four values, namely
 * comment, document, note and bulletin.
 */
namespace CommunityServices.Models
{
  public sealed class NewsFeedItemDto
  {
    #region properties
    public NewsFeedItemKind Kind { get; set; }

    public CommentDto Comment { get; set; }

    public DocumentDto Document { get; set; }

    public NoteDto Note { get; set; }

    public BulletinDto Bulletin { get; set; }
    #endregion
  }
}
