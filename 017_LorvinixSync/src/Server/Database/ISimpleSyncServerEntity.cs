using System;
using System.Diagnostics.Contracts;

namespace Lorvinix.Sync.Server.Database
{
	// This is split up into CreateItemEntity, PopulateItemEntity and SetEntity so that authentication can happen in between generation of the json and insertion of it into the structures.
	public interface ISimpleSyncServerEntity
	{
		// The server-side identifier
		string GetSyncItemId();

		// The unique identifier for the particular client instance on a particular device that authored this revision of the sync item.
		string ClientId { get; }

		// True if the item has been removed, false otherwise.
		bool IsDeleted { get; }

		// The date this entity was submitted to the service.
		DateTimeOffset ModifiedDate { get; }

		// The monotonically increasing number that represents the ordinal position of this revision in the service's database.
		long RevisionNumber { get; }
	}
}
