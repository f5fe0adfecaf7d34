/*
 * Names the server operation a data context is opened for.
 */
using System.Diagnostics.Contracts;
using Sytato.Utility;

namespace Lorvinix.Sync.Server.Database
{
	public enum SyncServerDataContextPurpose
	{
		GetServerId,
		GetLatestItems,
		SubmitItems
	}
}
