/*
 * Shared contract for items that carry a paged reply collection.
 */
namespace CommunityServices.Models
{
  public interface IHasReplies
  {
    ReplyCollectionDto Replies { get; set; }
  }
}
