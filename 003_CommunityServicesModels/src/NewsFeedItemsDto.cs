/*
 * A page of news feed entries held in an array.
 */
namespace CommunityServices.Models
{
  public sealed class NewsFeedItemsDto : PagedCollectionBaseDto
  {
    public NewsFeedItemDto[] Items { get; set; }
  }
}
