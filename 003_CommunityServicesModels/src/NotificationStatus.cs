/*
 * Read or unread notification state, plus Any as a third option.
 */
namespace CommunityServices.Models
{
  public enum NotificationStatus
  {
    Read,
    Unread,
    Any
  }
}
