/*
 * A page of comments, with the count, start and total from PagedCollectionBaseDto.
 */
using System.Collections.ObjectModel;

namespace CommunityServices.Models
{
  public class CommentCollectionDto : PagedCollectionBaseDto
  {
    #region properties
    public ReadOnlyCollection<CommentDto> Comments { get; set; }
    #endregion
  }
}
