/*
 * Exception for a patch that could not be applied, keeping the original sync item and the
 * patchable item involved; both properties are set only by the constructor.
 */
using System.Diagnostics.Contracts;
using Sytato.Utility;
using Sytato.Utility.Json;

namespace Lorvinix.Sync.Patch
{
	public class SyncItemPatchException : JsonPatchException
	{
		public SyncItemPatchException(string message, SyncItem originalSyncItem, IPatchableSyncItem patchableSyncItem) : base(message)
		{
			this.OriginalSyncItem = originalSyncItem;
			this.PatchableSyncItem = patchableSyncItem;
		}

		public SyncItem OriginalSyncItem { get; private set; }
		public IPatchableSyncItem PatchableSyncItem { get; private set; }
	}
}
