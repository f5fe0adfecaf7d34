namespace Lorvinix.Sync
{
	/// <summary>
	/// JsonSyncService copies CanPatch into the submit request and reads nothing else from these
	/// settings.
	/// </summary>
	public sealed class SyncSubmitItemsSettings
	{
		/// <summary>
		/// Indicates whether the client can process new SyncItem.Patch values. If the server encounters
		/// an item with an assigned patch (e.g., the client downloaded the data with an old version) and the
		/// the client sets CanPatch to false, the server will skip the item as if the client does not have permission
		/// to upload it (e.g., it is not included in the response's SuccessfulItemIds and does not create a conflict).
		/// </summary>
		public bool CanPatch { get; set; }
	}
}
