/*
 * Server-side item record exposing only its sync item identifier.
 */
using System.Diagnostics.Contracts;
using Sytato.Utility;

namespace Lorvinix.Sync.Server.Database
{
	public interface ISyncServerItemEntity
	{
		// The server-side identifier
		string GetSyncItemId();
	}
}
