/*
 * Enumerates the events that a notification can report.
 */
namespace CommunityServices.Models
{
  public enum NotificationKind
  {
    Comment,
    Post,
    PostReply,
    Reaction,
    Message,
    MessageReply,
    Note
  }
}
