using System;
using System.Diagnostics.Contracts;

namespace Lorvinix.Sync.Server.Database
{
	/// <summary>
	/// Revision metadata, read-only here unlike the archived entity.
	/// </summary>
	public interface ISyncServerRevisionEntity
	{
		// The unique identifier for the particular client instance on a particular device that authored this revision of the sync item.
		string ClientId { get; }

		// The date this entity was submitted to the service.
		DateTimeOffset ModifiedDate { get; }

		// The monotonically increasing number that represents the ordinal position of this revision in the service's database.
		long RevisionNumber { get; }

		// True if the item has been removed, false otherwise.
		bool IsDeleted { get; }
	}
}
