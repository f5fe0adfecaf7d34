/*
 * Adapts a repository typed to one item type to the untyped ISyncServerRepository. Public methods
 * check arguments, forward to the abstract Core methods and cast results to SyncItem. Submitted
 * items of another type never reach SubmitItemsCore; each gets an "invalidItemUploaded" error
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;

namespace Lorvinix.Sync.Server
{
  public abstract class SyncServerRepository<TSyncItem> : ISyncServerRepository where TSyncItem : SyncItem
  {
    protected abstract string GetServerIdCore();
    protected abstract string GetServerNameCore();
    protected abstract SyncSubmitResult<TSyncItem> SubmitItemsCore(SyncClientIds clientIds, IEnumerable<TSyncItem> items, SyncSubmitItemsSettings settings);
    protected abstract SyncLatestItemsResult<TSyncItem> GetLatestItemsCore(SyncClientIds clientIds, SyncMilestones milestones, SyncLatestItemsSettings settings);

    public string ServerId
    {
      get { return this.GetServerIdCore(); }
    }

    public string ServerName
    {
      get { return this.GetServerNameCore(); }
    }

    public SyncSubmitResult<SyncItem> SubmitItems(SyncClientIds clientIds, IEnumerable<SyncItem> items, SyncSubmitItemsSettings settings)
    {
      if (clientIds == null)
        throw new ArgumentNullException(nameof(clientIds));
      if (items == null)
        throw new ArgumentNullException(nameof(items));

      // The input is enumerated once here, so the filtering below runs over a fixed collection.
      var syncItems = items.ToReadOnlyCollection();
      var result = this.SubmitItemsCore(clientIds, syncItems.OfType<TSyncItem>(), settings).Cast<SyncItem>();
      // Example: of three submitted items, one of another type; the core receives two, and one
      // error with that item's id is appended after any core errors (null counts as none).
      if (syncItems.Where(x => !(x is TSyncItem)).Any())
        result.Errors = result.Errors.EmptyIfNull().Concat(syncItems.Where(x => !(x is TSyncItem)).Select(x => new SyncError { SubmittedItemId = x.Id, ErrorCode = "invalidItemUploaded" }));
      return result;
    }

    public SyncLatestItemsResult<SyncItem> GetLatestItems(SyncClientIds clientIds, SyncMilestones milestones, SyncLatestItemsSettings settings)
    {
      if (clientIds == null)
        throw new ArgumentNullException(nameof(clientIds));
      // Milestones and settings are passed on without checks.
      return this.GetLatestItemsCore(clientIds, milestones, settings).Cast<SyncItem>();
    }

    /// <summary>
    /// Builds one "wrongServerId" error per item and no revision number.
    /// </summary>
    protected SyncSubmitResult<TSyncItem> CreateSubmitResultForWrongServerId(IEnumerable<TSyncItem> items)
    {
      return new SyncSubmitResult<TSyncItem>
      {
        Errors = items.Select(item => new SyncError
        {
          SubmittedItemId = item.Id,
          ErrorCode = "wrongServerId",
        })
      };
    }
  }
}
