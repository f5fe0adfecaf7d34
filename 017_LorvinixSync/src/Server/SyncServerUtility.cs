using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;

namespace Lorvinix.Sync.Server
{
	///<summary>
	///Utility methods for synchronization servers
	///</summary>
	public static class SyncServerUtility
	{
		///<summary>
		///Gets whether the specified conflict resolution for a submitted item is valid
		///for the specified conflicting item
		///</summary>
		///<param name="submittedItemId">the id of the item that was submitted</param>
		///<param name="conflictingItem">the conflicting item, or <c>null</c> if there isn't
		///one</param>
		///<param name="recommendation">the conflict resolution for the submitted item</param>
		///<param name="recommendedItem">when <paramref name="recommendation"/> is
		///<see cref="SyncConflictResolution.MergeItems"/>, this is the item to use to perform the
		///merge; otherwise <c>null</c></param>
		///<returns><c>true</c> if the conflict resolution requested is valid; <c>false</c> if it
		///is not</returns>
		public static bool IsValidConflictResolution(string submittedItemId, SyncItem conflictingItem, SyncConflictResolution recommendation, SyncItem recommendedItem)
		{
			// Any value outside these three resolutions is rejected, so a newly added resolution
			// kind must be listed here before servers can return it.
			switch (recommendation)
			{
				case SyncConflictResolution.MergeItems:
					// A merge either leaves the merging to the client (null) or supplies the item
					// to merge into, which must keep the submitted id and carry a revision number
					// to write against.
					return recommendedItem == null || (recommendedItem.Id == submittedItemId && recommendedItem.RevisionNumber.HasValue);
				case SyncConflictResolution.OverwriteClientItem:
				case SyncConflictResolution.OverwriteServerItem:
					// Overwrites need no replacement body, so supplying one marks the reply as
					// malformed.
					return recommendedItem == null;
				default:
					return false;
			}
		}

		///<summary>
		///Gets whether a sync submit result is valid for a specified collection of items
		///</summary>
		///<param name="items">the collection of submitted items</param>
		///<param name="result">the result returned by the server</param>
		///<returns><c>true</c> if <paramref name="result"/> is valid; <c>false</c> if it is not.
		///</returns>
		public static bool IsValidSubmitResult(IEnumerable<SyncItem> items, SyncSubmitResult<SyncItem> result)
		{
			if (result == null)
				return false;

			int countProcessed = 0;
			// Each submitted id must appear at most once across successes, conflicts and errors
			// together; an id with no outcome at all is still accepted.
			foreach (SyncItem submittedItem in items)
			{
				string id = submittedItem.Id;

				var successful = result.SuccessfulItemIds.EmptyIfNull().Where(x => x == id).ToList();
				var conflicts = result.Conflicts.EmptyIfNull().Where(x => x.SubmittedItemId == id).ToList();
				var errors = result.Errors.EmptyIfNull().Where(x => x.SubmittedItemId == id).ToList();
				// More than one outcome for an id, such as both a success and a conflict, means
				// the reply cannot be trusted.
				if (successful.Count + conflicts.Count + errors.Count > 1)
					return false;

				var conflict = conflicts.SingleOrDefault();
				if (conflict != null)
				{
					// The conflicting copy must be strictly newer than the submitted revision,
					// otherwise there was nothing to clash with. Null revisions compare false here
					// and pass.
					if (conflict.SubmittedItemId != submittedItem.Id ||
						(conflict.OriginalItem != null && conflict.OriginalItem.Id != id) ||
						(conflict.ConflictingItem != null && (conflict.ConflictingItem.Id != id || conflict.ConflictingItem.RevisionNumber <= submittedItem.RevisionNumber)) ||
						(conflict.SubmittedItem != null && !conflict.SubmittedItem.IsEquivalentTo(submittedItem)) ||
						!IsValidConflictResolution(conflict.SubmittedItemId, conflict.ConflictingItem,
							conflict.Recommendation, conflict.RecommendedItem))
					{
						return false;
					}
				}

				countProcessed++;
			}

			// Any outcome left over after matching every submitted item refers to an id that was
			// never sent, for example 2 items submitted but 3 outcomes returned.
			if (result.SuccessfulItemIds.EmptyIfNull().Count() + result.Conflicts.EmptyIfNull().Count() +
				result.Errors.EmptyIfNull().Count() > countProcessed)
			{
				return false;
			}

			return true;
		}

		///<summary>
		///Gets whether the items in a syncing item result are valid and ordered by revision number
		///</summary>
		///<param name="result">the result to check for validity</param>
		///<returns><c>true</c> if the items are valid and ordered; <c>false</c> if they are not</returns>
		public static bool AreValidLatestItems(SyncLatestItemsResult<SyncItem> result)
		{
			if (result == null)
				return false;

			// Permissions and items are checked the same way: sorted by revision number ascending,
			// with ties broken by ordinal id, e.g. (5,"a"),(5,"b"),(6,"a") passes but
			// (5,"b"),(5,"a") fails.
			if (result.Permissions != null)
			{
				long? modified = null;
				string id = null;
				foreach (SyncPermission permission in result.Permissions)
				{
					if (permission.Id == null || permission.RevisionNumber == null)
						return false;

					if (modified.HasValue && permission.RevisionNumber.Value < modified.Value)
						return false;
					// When the revision changes, the id ordering restarts, so the previous id only
					// matters within one revision.
					if (modified != permission.RevisionNumber)
						modified = permission.RevisionNumber;
					else if (String.CompareOrdinal(permission.Id, id) < 0)
						return false;
					id = permission.Id;
				}
			}

			if (result.Items != null)
			{
				long? modified = null;
				string id = null;
				foreach (SyncItem item in result.Items)
				{
					if (item.Id == null || item.RevisionNumber == null)
						return false;

					if (modified.HasValue && item.RevisionNumber.Value < modified.Value)
						return false;
					if (modified != item.RevisionNumber)
						modified = item.RevisionNumber;
					else if (String.CompareOrdinal(item.Id, id) < 0)
						return false;
					id = item.Id;
				}
			}

			return true;
		}

		///<summary>
		///Resolves a conflict
		///</summary>
		///<typeparam name="TSyncItem">the type of item in the conflict
		///</typeparam>
		///<param name="conflict">the details of the conflict</param>
		///<remarks>The recommendation is determined as follows:
		///<list type="bullet">
		///<item><description>If the submitted item is deleted, then
		///<see cref="SyncConflictResolution.OverwriteClientItem"/></description></item>
		///<item><description>If the conflicting item is deleted, then
		///<see cref="SyncConflictResolution.OverwriteServerItem"/></description></item>
		///<item><description>If the submitted item is equivalent to the conflicting item, ignoring
		///revision numbers and modified date, then <see cref="SyncConflictResolution.OverwriteClientItem"/>
		///is returned as the recommendation</description></item>
		///<item><description>If the original item is equivalent to the submitted item, ignoring
		///revision numbers and modified date, then <see cref="SyncConflictResolution.OverwriteClientItem"/>
		///should be recommended</description></item>
		///<item><description>If the original item is equivalent to the conflicting item, ignoring
		///revision numbers and modified date, then <see cref="SyncConflictResolution.OverwriteServerItem"/>
		///should be recommended</description></item>
		///<item><description>If neither of the above applies, then:
		///<list type="bullet">
		///<item><description>Fall back to overwriting the client's item if the conflicting item's modified date is greater
		///than the submitted item's modified date; otherwise overwrite the server's item.</description></item>
		///</list>
		///</description>
		///</item>
		///</list>
		///</remarks>
		public static void ResolveConflict<TSyncItem>(SyncConflict<TSyncItem> conflict) where TSyncItem : SyncItem
		{
			ResolveConflict<TSyncItem>(conflict, null);
		}

		///<summary>
		///Resolves a conflict using a specified resolver (custom conflict resolution logic) delegate
		///</summary>
		///<typeparam name="TSyncItem">the type of item in the conflict
		///</typeparam>
		///<param name="conflict">the details of the conflict</param>
		///<param name="tryResolveConflict">a delegate to call.  the conflict will be passed to this
		///delegate.  if the delegate (or any other code) fails to figure out a resolution, the
		///return value should be <c>false</c> -- it will trigger fall back behavior.</param>
		///<remarks>The recommendation is determined as follows:
		///<list type="bullet">
		///<item><description>If the submitted item is deleted, then
		///<see cref="SyncConflictResolution.OverwriteClientItem"/></description></item>
		///<item><description>If the conflicting item is deleted, then
		///<see cref="SyncConflictResolution.OverwriteServerItem"/></description></item>
		///<item><description>If the submitted item is equivalent to the conflicting item, ignoring
		///revision numbers and modified date, then <see cref="SyncConflictResolution.OverwriteClientItem"/>
		///is returned as the recommendation</description></item>
		///<item><description>If the original item is equivalent to the submitted item, ignoring
		///revision numbers and modified date, then <see cref="SyncConflictResolution.OverwriteClientItem"/>
		///should be recommended</description></item>
		///<item><description>If the original item is equivalent to the conflicting item, ignoring
		///revision numbers and modified date, then <see cref="SyncConflictResolution.OverwriteServerItem"/>
		///should be recommended</description></item>
		///<item><description>If neither of the above applies, then:
		///<list type="bullet">
		///<item><description>Check if user specified <paramref name="tryResolveConflict"/>:</description>
		///<list type="bullet">
		///<item><description>If <paramref name="tryResolveConflict"/> is provided, and it returns
		///<c>true</c>:
		///<list type="bullet">
		///<item><description>When the recommended item is specified, and the
		///resolution is <see cref="SyncConflictResolution.MergeItems"/>, ensure its
		///<see cref="SyncItem.RevisionNumber"/> is the value of the conflicting item's
		///<see cref="SyncItem.RevisionNumber"/> -- this
		///is to help avoid anyone else from injecting a concurrent conflict when merging.</description>
		///</item>
		///</list>
		///</description>
		///</item>
		///<item><description>Otherwise, the expected behavior is:
		///<list type="bullet">
		///<item><description>Fall back to overwriting the client's item if the conflicting item's modified date is greater
		///than the submitted item's modified date; otherwise overwrite the server's item.</description></item>
		///</list>
		///</description>
		///</item>
		///</list>
		///</description>
		///</item>
		///</list>
		///</description>
		///</item>
		///</list>
		///</remarks>
		public static void ResolveConflict<TSyncItem>(SyncConflict<TSyncItem> conflict, Func<SyncConflict<TSyncItem>, bool> tryResolveConflict) where TSyncItem : SyncItem
		{
			// Submitted must not be null; conflicting may be null when the server has no copy, and
			// original may be null when the client had no base copy.
			TSyncItem original = conflict.OriginalItem;
			TSyncItem conflicting = conflict.ConflictingItem;
			TSyncItem submitted = conflict.SubmittedItem;

			// A deletion on the client loses to a live server copy. The null check comes first so
			// the later branches can dereference conflicting.
			if (conflicting != null && submitted.IsDeleted)
				conflict.Recommendation = SyncConflictResolution.OverwriteClientItem;
			else if (conflicting == null || conflicting.IsDeleted)
				conflict.Recommendation = SyncConflictResolution.OverwriteServerItem;
			else if (submitted.IsEquivalentTo(conflicting, SyncItem.EquivalenceOptions.IgnoreRevisionNumber | SyncItem.EquivalenceOptions.IgnoreModifiedDate))
				conflict.Recommendation = SyncConflictResolution.OverwriteClientItem;
			else if (original != null && original.IsEquivalentTo(submitted, SyncItem.EquivalenceOptions.IgnoreRevisionNumber | SyncItem.EquivalenceOptions.IgnoreModifiedDate))
				conflict.Recommendation = SyncConflictResolution.OverwriteClientItem;
			else if (original != null && original.IsEquivalentTo(conflicting, SyncItem.EquivalenceOptions.IgnoreRevisionNumber | SyncItem.EquivalenceOptions.IgnoreModifiedDate))
				conflict.Recommendation = SyncConflictResolution.OverwriteServerItem;
			else if (tryResolveConflict != null && tryResolveConflict(conflict))
			{
				if (conflict.RecommendedItem != null && conflict.Recommendation == SyncConflictResolution.MergeItems)
				{
					// make sure this item doesn't become a conflict later, "stealing" part of this merge variation
					TSyncItem recommended = conflict.RecommendedItem;
					// Pinning the merged item to the conflicting revision means any later server
					// change makes this merge submit clash again, instead of overwriting that
					// change silently.
					recommended.RevisionNumber = conflicting.RevisionNumber;
				}
			}
			else
			{
				// fall back
				conflict.Recommendation = conflicting.ModifiedDate > submitted.ModifiedDate ?
					SyncConflictResolution.OverwriteClientItem : SyncConflictResolution.OverwriteServerItem;
			}

			// The submitted and original bodies are kept only for a merge the client must perform
			// itself; a merge with a supplied item or any overwrite drops them to shrink the
			// reply.
			if (conflict.Recommendation != SyncConflictResolution.MergeItems || conflict.RecommendedItem != null)
			{
				// don't need the body anymore
				conflict.SubmittedItem = null;
				conflict.OriginalItem = null;
			}

			// The conflicting body is dropped only when the merged item is already supplied, since
			// the client then has everything it needs.
			if (conflict.Recommendation == SyncConflictResolution.MergeItems && conflict.RecommendedItem != null)
			{
				// don't need the body anymore
				conflict.ConflictingItem = null;
			}
		}
	}
}
