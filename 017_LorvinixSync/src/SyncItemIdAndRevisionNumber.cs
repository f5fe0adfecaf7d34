using System.Diagnostics.CodeAnalysis;
using Sytato.Utility;

namespace Lorvinix.Sync {
	/// <summary>
	/// This is a specific item id and revision number. It can be used to represent the result of an upload of a new item, with the resulting server item id.
	/// It can also represent an item revision record, for use checking sync state.
	/// </summary>
	public sealed class SyncItemIdAndRevisionNumber {
		/// <summary>
		/// This is the globally unique identifier for the item.
		/// </summary>
		public string ItemId { get; set; }

		/// <summary>
		/// Every item has a revision number, which is an integral collection-wide unique id, marking when the item was last modified.
		/// Note that a deleted item can still have a revision number, the deletion was (also) assigned a revision number.
		/// </summary>
		public long? RevisionNumber { get; set; }
	}
}
