using System.Diagnostics.Contracts;
using Sytato.Utility;
using Sytato.Utility.Json;

namespace Lorvinix.Sync.Patch
{
	/// <summary>
	/// An implementation of this interface in a SyncItem class can be used to produce a diff (using ShouldCreatePatch and CreatePatchFrom)
	/// that can be uploaded to the server instead of the complete SyncItem. When downloading, the latest complete SyncItem will be available
	/// and can be modified in place using ApplyPatchTo.
	/// </summary>
	public interface IPatchableSyncItem
	{
		// True if this object is a patch rather than a full item.
		bool IsPatch();

		// This needs to be a separate property because this object cannot necessarily represent partially created state.
		long? GetPatchedRevisionNumber();
		
		// Return a new item with the modifications in this object applied to it.
		// Must throw SyncItemPatchException if the patch cannot be applied.
		SyncItem ApplyPatchTo(SyncItem item);
		
		// True if a patch worth uploading is available.
		bool ShouldCreatePatch();

		// The resulting class must define a non-null value for PatchedRevisionNumber.
		SyncItem CreatePatchFrom(SyncItem item);
	}
}
