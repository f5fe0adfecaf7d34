using System.Diagnostics.Contracts;
using Sytato.Utility.Threading;

namespace Lorvinix.Sync.Client
{
	// Interface to determine extended mismatches that would be omitted by SyncItem.HasMismatches.
	public interface ISyncSupportsExtendedMismatchReporting
	{
		// Returns true if there were non-repairable mismatches. This result is more useful than just having the implementation return
		// non-null exception to validation logic which doesn't want to fail immediately (it wants to repair as much as possible).
		// Throws exception on bad input parameters rather than missing a state transition. Other non-repairable errors may also throw.
		bool DetectExtendedMismatches(IWorkState state, SyncItem clientItem, SyncItem serverItem, SyncMismatchBehavior mismatchBehavior, ISyncMismatchReporter reporter);
	}
}
