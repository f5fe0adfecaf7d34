namespace Lorvinix.Documents.Contracts
{
	using System;

	public static class MigrationUtility
	{
		/// <summary>
		/// Server id used for items migrated from the first sync system.
		/// </summary>
		public static readonly string UpgradedSyncServerId = "upgraded-from-sync-v1";

		/// <summary>
		/// Utility meant to assist in creating revision numbers for migration code from the old Sync system to
		/// the new Sync services.
		/// </summary>
		/// <param name="syncDate">
		/// The 'lastModifiedTime' property of the sync item (in Sync v1) that is the subject of the migration.
		/// </param>
		/// <returns>
		/// Revision number that is equal or smaller than the real revision number. This ensures that sync2 client
		/// will always force an update when it gets this number from the server for the first time.
		/// </returns>
		public static long CreateRevisionNumberFromSyncDate(DateTime syncDate)
		{
			// It's unsigned 64-bit integer but we can only use 63 bits, because Cassandra doesn't
			// support unsigned 64-bit integers.
			return Math.Max(1, (syncDate - MiniumumSyncDate).Ticks / TimeSpan.TicksPerSecond);
		}

		// SyncDate is stored in the user's local time zone. We use UtcDateTime because we don't want to take
		// away the additional 13 hours around the global date-line.
		public static long CreateRevisionNumberFromSyncDate(DateTimeOffset syncDate)
		{
			// Converting to UTC first keeps offsets from shifting the revision. For example,
			// 2009-01-02T00:00Z gives 86400.
			return CreateRevisionNumberFromSyncDate(syncDate.UtcDateTime);
		}

		/// <summary>
		/// Revision numbers count whole seconds from this instant.
		/// </summary>
		public static readonly DateTime MiniumumSyncDate = new DateTime(2009, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	}
}
