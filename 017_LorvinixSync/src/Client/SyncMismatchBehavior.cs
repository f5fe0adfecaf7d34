/*
 * Chooses whether detected client/server mismatches are only reported or also repaired.
 */
using System.Diagnostics.Contracts;
using StringUtility = Sytato.Utility.StringUtility;
using Sytato.Utility.Json;
using Sytato.Utility.Threading;
using Lorvinix.Sync;

namespace Lorvinix.Sync.Client
{
	public enum SyncMismatchBehavior
	{
		Report,
		Repair
	}
}
