/*
 * Base class that lets a store for one concrete sync item type serve the untyped
 * ISyncClientRepository interface. Each public member forwards to a protected abstract Core method
 * that a subclass supplies. Only item data changes type on the way through: gathered items are
 * widened to SyncItem going out, and submit results are cast to TSyncItem coming in. The class
 * enforces no order among these calls and holds no state apart from the ItemModified event
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Lorvinix.Sync.Client
{
	public abstract class SyncClientRepository<TSyncItem> : ISyncClientRepository
		where TSyncItem : SyncItem
	{
		protected abstract string GetClientIdCore();
		protected abstract string GetServerIdCore();

		public string ClientId
		{
			get { return this.GetClientIdCore(); }
		}

		public string ServerId
		{
			get { return this.GetServerIdCore(); }
		}

		public string SyncItemName
		{
			// Uses the short type name without its namespace, so two item types with the same name
			// in different namespaces report the same value.
			get { return typeof(TSyncItem).Name; }
		}

		protected abstract void BeginSyncCore();
		public void BeginSync()
		{
			this.BeginSyncCore();
		}

		protected abstract ReadOnlyCollection<TSyncItem> GatherModifiedItemsCore(SyncOptions options, IWorkState state);
		public ReadOnlyCollection<SyncItem> GatherModifiedItems(SyncOptions options, IWorkState state)
		{
			// Widens each TSyncItem to SyncItem; the cast cannot fail because of the where
			// constraint.
			return this.GatherModifiedItemsCore(options, state).AsReadOnly(x => (SyncItem)x);
		}

		public event EventHandler ItemModified;
		/// <summary>
		/// Lets subclasses signal a local change to listeners, with this repository given as the
		/// sender.
		/// </summary>
		protected void RaiseItemModified()
		{
			ItemModified.Raise(this);
		}

		protected abstract void IntegrateSubmitResultCore(SyncSubmitResult<TSyncItem> result, SyncClientSyncResult syncResult, IWorkState state);
		public void IntegrateSubmitResult(SyncSubmitResult<SyncItem> result, SyncClientSyncResult syncResult, IWorkState state)
		{
			// Converts the untyped submit result to the subclass's item type so the Core method
			// works with TSyncItem.
			this.IntegrateSubmitResultCore(result.Cast<TSyncItem>(), syncResult, state);
		}

		protected abstract SyncMilestones GetLastKnownMilestonesCore();
		public SyncMilestones GetLastKnownMilestones()
		{
			return this.GetLastKnownMilestonesCore();
		}

		protected abstract void IntegrateLatestPermissionsCore(IEnumerable<SyncPermission> permissions, SyncMilestone? milestone,
			SyncClientSyncResult syncResult, IWorkState state);
		public void IntegrateLatestPermissions(IEnumerable<SyncPermission> permissions, SyncMilestone? milestone,
			SyncClientSyncResult syncResult, IWorkState state)
		{
			this.IntegrateLatestPermissionsCore(permissions, milestone, syncResult, state);
		}

		protected abstract void IntegrateLatestItemsCore(IEnumerable<SyncItem> items, SyncMilestone? milestone,
			SyncClientSyncResult syncResult, IWorkState state);
		/// <summary>
		/// Unlike submit results, incoming items are passed on as SyncItem, so the Core
		/// implementation must convert them itself if it needs TSyncItem.
		/// </summary>
		public void IntegrateLatestItems(IEnumerable<SyncItem> items, SyncMilestone? milestone, 
			SyncClientSyncResult syncResult, IWorkState state)
		{
			this.IntegrateLatestItemsCore(items, milestone, syncResult, state);
		}

		protected abstract ReadOnlyCollection<string> GetItemsNeedingDownloadCore(SyncOptions options);
		public ReadOnlyCollection<string> GetItemsNeedingDownload(SyncOptions options)
		{
			return this.GetItemsNeedingDownloadCore(options);
		}

		protected abstract void EndSyncCore();
		public void EndSync()
		{
			this.EndSyncCore();
		}

		protected abstract void ResetServerIdCore(string serverId);
		public void ResetServerId(string serverId)
		{
			this.ResetServerIdCore(serverId);
		}

		protected abstract ReadOnlyCollection<string> GetSyncedItemIdsCore();
		public ReadOnlyCollection<string> GetSyncedItemIds()
		{
			return this.GetSyncedItemIdsCore();
		}

		protected abstract TSyncItem GetSyncItemCore(string id);
		public SyncItem GetSyncItem(string id)
		{
			// The TSyncItem from the subclass is returned as its SyncItem base type.
			return this.GetSyncItemCore(id);
		}

		protected abstract SyncClientItemState? GetSyncItemStateCore(string id);
		/// <summary>
		/// A null result passes through unchanged, as the nullable return type allows.
		/// </summary>
		public SyncClientItemState? GetSyncItemState(string id)
		{
			return this.GetSyncItemStateCore(id);
		}

		protected abstract void RepairSyncItemCore(string id);
		public void RepairSyncItem(string id)
		{
			RepairSyncItemCore(id);
		}

		protected abstract bool SupportsPatchingCore();
		public bool SupportsPatching()
		{
			return this.SupportsPatchingCore();
		}

		protected abstract int CountSyncItemStateCore(SyncClientItemState state);
		public int CountSyncItemState(SyncClientItemState state)
		{
			return CountSyncItemStateCore(state);
		}

		protected abstract void DeleteItemsNeedingDownloadCore(IEnumerable<string> itemIds);
		public void DeleteItemsNeedingDownload(IEnumerable<string> itemIds)
		{
			DeleteItemsNeedingDownloadCore(itemIds);
		}

		protected abstract string GetServerRevisionCore();
		public string GetServerRevision()
		{
			return GetServerRevisionCore();
		}

		protected abstract void SetServerRevisionCore(string revision);
		public void SetServerRevision(string revision)
		{
			SetServerRevisionCore(revision);
		}
	}
}
