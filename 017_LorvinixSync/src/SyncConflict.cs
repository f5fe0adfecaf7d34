using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Sytato.Utility;
using Sytato.Utility.Json;
using Newtonsoft.Json;

namespace Lorvinix.Sync {
	/// <summary>
	/// One conflict between a submitted item and the server's copy, with the common ancestor and an
	/// optional recommended merge.
	/// </summary>
	public class SyncConflict<TSyncItem> where TSyncItem : SyncItem {
		/// <summary>
		/// If specified, this is the identifier provided by the client for the submitted item. It can be used to associate
		/// the specific conflict.
		/// </summary>
		[JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
		public string SubmittedItemId { get; set; }

		/// <summary>
		/// The recommended conflict resolution scheme, which was either inferred from the differences between the submitted
		/// item and in-sync item, in the case of missing or deleted items, or recommended by the synchronization service
		/// based on the differences between the submitted item and the in-sync item.
		/// </summary>
		[JsonProperty("do", DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(SyncConflictResolution.MergeItems)]
		public SyncConflictResolution Recommendation { get; set; }

		/// <summary>
		/// The item of which both the submitted item and in sync item where changes (they share the same revision number),
		/// or null if no revision number was specified with the submitted changes.
		/// </summary>
		[JsonProperty("orig", NullValueHandling = NullValueHandling.Ignore)]
		public TSyncItem OriginalItem { get; set; }

		/// <summary>
		/// The item that is conflicting with the submitted changes in the collection's transaction log, that is, the item the
		/// submitted item is not in sync with. This will be null if the submitted changes are in fact for a new item.
		/// </summary>
		[JsonProperty("con", NullValueHandling = NullValueHandling.Ignore)]
		public TSyncItem ConflictingItem { get; set; }

		/// <summary>
		/// The item as it was submitted. This could be used for a "my version" merge, or alternatively it could be provided
		/// for user inspection. Note that the submitted changes could actually be an item transaction, so the revision number
		/// will only be available if the submitted changes were provided in full.
		/// The submitted item may only be returned for items with the Read permission.
		/// </summary>
		[JsonProperty("sub", NullValueHandling = NullValueHandling.Ignore)]
		public TSyncItem SubmittedItem { get; set; }

		/// <summary>
		/// The recommended merge of the conflict. This may be provided for client-side merges in the case of transaction submission, otherwise the submitted
		/// item will be identical and there will be no recommended changes. This may also be provided for collections translation support, but the submitted
		/// changes may not yet have an item id, so a server module will need to remap the sync item's ids before assigning a revision number and saving.
		/// </summary>
		[JsonProperty("rec", NullValueHandling = NullValueHandling.Ignore)]
		public TSyncItem RecommendedItem { get; set; }

		/// <summary>
		/// The double cast through object is needed because there is no compile-time conversion
		/// between two type parameters; an item that is not a T throws InvalidCastException, so
		/// check CanCast first.
		/// </summary>
		public SyncConflict<T> Cast<T>() where T : SyncItem {
			return new SyncConflict<T> {
				SubmittedItemId = this.SubmittedItemId, Recommendation = this.Recommendation,
				OriginalItem = (T)(object)this.OriginalItem, ConflictingItem = (T)(object)this.ConflictingItem,
				SubmittedItem = (T)(object)this.SubmittedItem, RecommendedItem = (T)(object)this.RecommendedItem
			};
		}

		/// <summary>
		/// A null item passes for any T, so this returns true when every item is null, and Cast
		/// then yields a conflict with all items null.
		/// </summary>
		public bool CanCast<T>() where T : SyncItem {
			return (this.OriginalItem == null || this.OriginalItem is T) &&
				   (this.ConflictingItem == null || this.ConflictingItem is T) &&
				   (this.SubmittedItem == null || this.SubmittedItem is T) &&
				   (this.RecommendedItem == null || this.RecommendedItem is T);
		}

		public MergeTriple<TSyncItem> ToMergeTriple() {
			// Both sides of the conflict are required because Newer and Older are never left null;
			// OriginalItem may still be null when no revision number was sent.
			if (this.ConflictingItem == null) throw new InvalidOperationException("ConflictingItem must not be null when converting to a MergeTriple.");
			if (this.SubmittedItem == null) throw new InvalidOperationException("SubmittedItem must not be null when converting to a MergeTriple.");
			// A tie in ModifiedDate counts the submitted item as newer, so the local copy wins
			// when both dates are equal.
			bool submittedItemIsNewer = this.SubmittedItem.ModifiedDate >= this.ConflictingItem.ModifiedDate;
			return new MergeTriple<TSyncItem> {
				Original = this.OriginalItem,
				Newer = submittedItemIsNewer ? this.SubmittedItem : this.ConflictingItem,
				Older = submittedItemIsNewer ? this.ConflictingItem : this.SubmittedItem
			};
		}

		public override string ToString() {
			return JsonUtility.ToJson(this);
		}
	}
}
