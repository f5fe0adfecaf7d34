using System;
using System.Diagnostics.Contracts;

namespace Lorvinix.Sync.Server.Database
{
	/// <summary>
	/// Stored form of one item revision, kept after newer revisions replace it.
	/// </summary>
	public interface ISyncServerArchivedEntity
	{
		// The globally unique identifier for the sync item storing this entity.
		string SyncId { get; set; }

		// The identifier of the user who logged into the service to author the sync item represented by this entity.
		int UserId { get; set; }

		// The unique identifier for the particular client instance on a particular device that authored this revision of the sync item.
		string ClientId { get; set; }

		// The date this entity was submitted to the service.
		DateTimeOffset ModifiedDate { get; set; }

		// The monotonically increasing number that represents the ordinal position of this revision in the service's database.
		long RevisionNumber { get; set; }

		// True if the item has been removed, false otherwise.
		bool IsDeleted { get; set; }

		// The sync item itself, either full or partial, serialized as json and compressed.
		byte[] CompressedJson { get; set; }
		
		// Timestamp of when the record was indexed
		DateTime UploadDate { get; set; }
	}
}
