using System.Diagnostics.Contracts;
using Sytato.Utility;

namespace Lorvinix.Sync.Client
{
	/// <summary>
	/// Defines why a sync operation is being performed. Initiators of syncs must specify a valid value when they
	/// initialize the SyncClientStore. After initialization, the purpose may not be changed.
	/// </summary>
	[ObjectiveCVisible]
	public enum SyncPurpose
	{
		// This tells the sync operation to check for any modifications since the last complete sync and download
		// the latest items from the service. Any items the client has will be merged with the server's copy of the
		// items.
		Normal,

		// Tells the sync operation to upload any items recently done offline while also downloading any recent changes
		// from the service.
		Startup,

		// Tells the sync operation to upload any local changes while not downloading any changes from the server.
		Shutdown,

		// Tells the sync operation to upload any local changes and ignore any recent changes from the server.
		Upload,

		// Tells the sync operation to download any recent changes from the service and ignore any local modifications.
		Download,

		// Tells the sync operation to retry any items with errors and ignore any nonerror modifications to the local or server item.
		RetryErrors,

		// Requests the sync operation to refresh the client from the server as much as possible.
		Refresh
	}
}
