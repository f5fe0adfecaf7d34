/*
 * Wraps a read-only list of reactions for transfer.
 */
using System.Collections.ObjectModel;

namespace CommunityServices.Models
{
  public class ReactionCollectionDto
  {
    #region properties
    public ReadOnlyCollection<ReactionDto> Reactions { get; set; }
    #endregion
  }
}
