/*
 * A page of message replies with the count, start and total from PagedCollectionBaseDto.
 */
using System.Collections.ObjectModel;

namespace CommunityServices.Models
{
  public class MessageReplyCollectionDto : PagedCollectionBaseDto
  {
    #region properties
    public ReadOnlyCollection<MessageReplyDto> Replies { get; set; }
    #endregion
  }
}
