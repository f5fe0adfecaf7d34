using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;

namespace Lorvinix.Sync.Client
{
	/// <summary>
	/// Talks to the sync service directly with no local state, connecting and disconnecting around
	/// every call.
	/// </summary>
	public class StatelessSyncClient<TSyncItem> where TSyncItem : SyncItem
	{
		public StatelessSyncClient(ISyncService syncService)
		{
			if (syncService == null)
				throw new ArgumentNullException("syncService");

			m_syncService = syncService;
		}

		public TSyncItem GetItem(string itemId, bool isDeleted = false)
		{
			// Returns null when the server has no matching item, or when its deleted flag differs
			// from isDeleted.
			return this.GetItems(new[] { itemId }, isDeleted).FirstOrDefault();
		}

    public ReadOnlyCollection<TSyncItem> GetItems(IEnumerable<string> itemIds, bool isDeleted = false)
		{
			// connect to the sync service
      m_syncService.Connect();

			// get the items from the sync service for the given item ids
			// note that we use very high item milestone to ensure we get all tombstones back for any items that may be deleted
			var items = m_syncService.GetLatestItems(
			  new SyncMilestones { ItemMilestone = SyncMilestone.FromRevisionNumberAndItemId(long.MaxValue) },
			  new SyncLatestItemsSettings { RequestedItemIds = itemIds, IncludeFullTombstones = isDeleted });

      // This disconnect is skipped if GetLatestItems throws, unlike the scoped disconnect in
      // GetAllItems.
      m_syncService.Disconnect();
			// Filtering on IsDeleted means a request for live items drops tombstones, and a
			// request for deleted items drops live ones.
			return items.Items.EmptyIfNull().Where(x => x.IsDeleted == isDeleted).Cast<TSyncItem>().ToReadOnlyCollection();
		}

		public ReadOnlyCollection<TSyncItem> GetAllItems()
		{
			// connect to the sync service, disconnecting when done
      m_syncService.Connect();
      using (Scope.Create(() => m_syncService.Disconnect()))
			{
				// get all items from the sync service
				var items = m_syncService.GetLatestItems(
				  new SyncMilestones { ItemMilestone = SyncMilestone.FromRevisionNumberAndItemId(0) }, 
				  new SyncLatestItemsSettings());
				return items.Items.EmptyIfNull().Where(x => !x.IsDeleted).Cast<TSyncItem>().ToReadOnlyCollection();
			}
		}

		public UpdateItemsResult UpdateItem(TSyncItem item, double? timeZoneOffset)
		{
			return this.UpdateItems(new[] { item }, timeZoneOffset);
		}

    public UpdateItemsResult UpdateItems(IEnumerable<TSyncItem> items, double? timeZoneOffset)
		{
      if (items == null)
        throw new ArgumentNullException("items");

      var result = new UpdateItemsResult();
      var syncItems = items.Cast<SyncItem>().ToList();

			// update items with revision date of now
			var now = DateTimeOffset.UtcNow.ToOffset(TimeSpan.FromHours(timeZoneOffset ?? 0));
			// Mutates the caller's items, so they carry the new modified date after the call.
			foreach (var syncItem in syncItems)
				syncItem.ModifiedDate = now;

			// connect to the sync service
      m_syncService.Connect();

			// update the items with the server
			var submitResults = m_syncService.SubmitItems(syncItems, new SyncSubmitItemsSettings { CanPatch = false });

      // disconnect
      m_syncService.Disconnect();

      // update the result object
      result.Errors = submitResults.Errors;
      result.Conflicts = submitResults.Conflicts;
      result.NewRevisionNumber = submitResults.NewRevisionNumber;
			return result;
    }

		readonly ISyncService m_syncService;
	}
}
