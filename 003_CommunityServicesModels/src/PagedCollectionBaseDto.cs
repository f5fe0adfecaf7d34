/*
 * Base for paged results: item count, optional start offset and total.
 */
namespace CommunityServices.Models
{
  public class PagedCollectionBaseDto
  {
    #region properties
    public int Count { get; set; }
    public int? Start { get; set; }
    public int? Total { get; set; }
    #endregion
  }
}
