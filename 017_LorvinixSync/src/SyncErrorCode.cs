using System.Diagnostics.Contracts;
using Sytato.Utility;

namespace Lorvinix.Sync
{
	// All clients that support sync must synchronize their error values here.
	public static class SyncErrorCode
	{
		// Server returns this error when client is denied permission.
		public const string NoPermission = "noPermission";

		// Server returns this error when client server id does not match. Client must reset sync state if it receives this error.
		public const string WrongServerId = "wrongServerId";

		// Server returns this error when it is unable to parse or validate an item uploaded by a client.
		public const string InvalidItemUploaded = "invalidItemUploaded";

		// Client generates this error when it is able to download an item but unable to parse or validate it.
		public const string InvalidItemDownloaded = "invalidItemDownloaded";

		// Client generates this error if it is unable to apply a patch received from a server to its local copy of the patched item.
		public const string UnableToApplyPatch = "unableToApplyPatch";

		// Client generates this error if it is asked to sync while another sync is in progress and it or the server
		// cannot process the sync until the in-progress sync completes.
		public const string PendingSubmit = "pendingSubmit";
	}
}
