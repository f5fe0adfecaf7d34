/*
 * Records a flag on a comment, reply or note, named by id and ItemKind, with optional count.
 */
namespace CommunityServices.Models
{
  public sealed class FlaggedItemDto
  {
    #region properties
    public long? FlagId { get; set; }
    public long ItemId { get; set; }
    public ItemKind ItemKind { get; set; }
    public int? FlagCount { get; set; }
    #endregion
  }
}
