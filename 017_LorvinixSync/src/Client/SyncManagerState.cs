using Sytato.Utility;

namespace Lorvinix.Sync.Client
{
	/// <summary>Defines the overall state of the sync operation.</summary>
	[ObjectiveCVisible]
	public enum SyncManagerState
	{
		// Sync is not active.
		Inactive,

		// Sync is not working on a job right now but will soon.
		Idle,

		// Sync will become active at some point, perhaps after some small delay.
		// Clients may show the UI to indicate to the user that a sync will be coming.
		Pending,

		// Sync is in progress.
		Syncing,

		// Sync encountered an error and will not run (successfully) again until some event occurs.
		// RetriedAfterTime/DateTimeError: Sync will retry at RetryTime.
		// RetriedAfterEvent/GenericError: Sync will not run until client handles error.
		// RetriedNever/*: Sync will not run until user restarts app or calls WorkManager.StartJob().
		Error,

		// This state is appropriate when the client is in the early stages of shutting down.
		// remains in this state until the instance is disposed. The WorkManager will accept
		// the sync without complaint and go immediately to the idle state.
		// This state stops requests for piggyback syncs.
		Stopped
	}
}
