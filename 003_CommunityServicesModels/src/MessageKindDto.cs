/*
 * Read or unread state of a message; Read is 0.
 */
namespace CommunityServices.Models
{
  public enum MessageKindDto
  {
    Read,

    Unread
  }
}
