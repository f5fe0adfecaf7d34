/*
 * Wraps a read-only list of per-destination count entries for transfer.
 */
using System.Collections.ObjectModel;

namespace CommunityServices.Models
{
  public class AccountNoteTotalCollectionDto
  {
    public ReadOnlyCollection<AccountNoteTotalDto> Items { get; set; }
  }
}
