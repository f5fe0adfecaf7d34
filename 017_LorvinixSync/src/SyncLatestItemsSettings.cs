using System.Collections.Generic;
using System.Linq;

namespace Lorvinix.Sync
{
	/// <summary>
	/// Optional per-request settings; when they are null, no items are forced in and no uploads are
	/// excluded.
	/// </summary>
	public sealed class SyncLatestItemsSettings
	{
		/// <summary>
		/// Item IDs of any requested items you want to definitely get. 
		/// If an item is older than the item milestone, you'd still get those items in the response.
		/// </summary>
		public IEnumerable<string> RequestedItemIds { get; set; }

		/// <summary>
		/// Item IDs that you want to implicitly mark as saved from now on.
		/// </summary>
		public IEnumerable<string> UploadedItemIds { get; set; }

		/// <summary>
		/// Whether the client supports patching (D3D). Will be true if clientId is != null, but 
		/// we're currently providing it separately in case we change our client architecture to
		/// use the same server object without clientId context.
		/// </summary>
		public bool CanPatch { get; set; }

		/// <summary>
		/// Whether the client will accept full tombstones for items. A tombstone is a SyncItem with
		/// its View property set to null, which indicates that the client should delete its local
		/// copy. Partial tombstones are represented as SyncItem's with IsDeleted = true and View != null.
		/// </summary>
		public bool IncludeFullTombstones { get; set; }
	}
}
