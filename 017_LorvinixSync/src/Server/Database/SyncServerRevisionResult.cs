/*
 * Outcome of a server revision: its new number and the item ids that succeeded.
 */
using System.Collections.ObjectModel;

namespace Lorvinix.Sync.Server.Database
{
  public sealed class SyncServerRevisionResult
  {
    public long? NewRevisionNumber { get; set; }
    public ReadOnlyCollection<string> SuccessfulItemIds { get; set; }
  }
}
