namespace Lorvinix.Sync.Server
{
	/// <summary>
	/// JsonSyncService fills only ServerId and ClientId. CreateArchiveFromSyncItem needs UserId set
	/// to text that parses as an int.
	/// </summary>
	public sealed class SyncClientIds
	{
		/// <summary>
		/// Gets or sets the identifier of the sync server.
		/// </summary>
		/// <remarks>
		/// The sync server identifier is a value returned from the server itself.
		/// </remarks>
		public string ServerId { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the client.
		/// </summary>
		public string ClientId { get; set; }

		/// <summary>
		/// Gets or sets the identifier of the sync user.
		/// </summary>
		public string UserId { get; set; }
	}
}
