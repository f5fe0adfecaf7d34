/*
 * Extension helpers that copy a sync item through Clone. One also sets the revision number on the
 * copy, and the other passes null through unchanged.
 */
using Lorvinix.Sync;

namespace Lorvinix.Sync
{
	public static class SyncItemUtility
	{
		public static TSyncItem CloneWithRevisionNumber<TSyncItem>(this TSyncItem item, long? revisionNumber)
			where TSyncItem : SyncItem
		{
			var newItem = (TSyncItem) item.Clone();
			newItem.RevisionNumber = revisionNumber;
			return newItem;
		}

		public static TSyncItem CloneOrNull<TSyncItem>(this TSyncItem item)
			where TSyncItem : SyncItem
		{
			return item == null ? null : (TSyncItem) item.Clone();
		}
	}
}
