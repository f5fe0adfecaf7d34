/*
 * A page of replies, used as the Replies of IHasReplies items.
 */
using System.Collections.ObjectModel;

namespace CommunityServices.Models
{
  public class ReplyCollectionDto: PagedCollectionBaseDto
  {
    #region properties
    public ReadOnlyCollection<ReplyDto> Replies { get; set; }
    #endregion
  }
}
