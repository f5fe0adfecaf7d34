/*
 * Keeps a client's sync bookkeeping in SQLite. It uses a key/value info table for client id,
 * server id, milestones, server revision and contract version, and a companion "<name>Version"
 * table holding that table's schema version. A SyncItemsToPatch table stores compressed JSON item
 * copies keyed by item id. Every public create overload funnels into the private
 * CreateSyncInfoTable, which writes schema version 3 and a fresh client id. VerifySyncInfoTable
 * upgrades older info layouts in place and is meant to run against an existing database before its
 * values are read. All methods work through the caller's IConnector.
 */
using System;
using System.Diagnostics.Contracts;
using Sytato.Utility;
using Sytato.Utility.Data;
using Sytato.Utility.Json;
using Newtonsoft.Json;
using StringUtility = Sytato.Utility.StringUtility;

namespace Lorvinix.Sync.Client.Sqlite
{
	public class SqliteSyncClientRepositoryUtility
	{
		// ReSharper disable once MemberCanBePrivate.Global
		public const string DefaultSyncInfoTableName = "SyncInfo";
		// ReSharper disable once InconsistentNaming
		internal const string ClientIdKey = "ClientId";
		// ReSharper disable once InconsistentNaming
		internal const string ServerIdKey = "ServerId";
		internal const string ServerRevisionKey = "ServerRevision";
		internal const string LastKnownPermissionMilestoneKey = "LastKnownPermissionMilestone";
		internal const string LastKnownItemMilestoneKey = "LastKnownItemMilestone";
		internal const string SyncContractVersionKey = "SyncContractVersion";
		/// <summary>
		/// Schema version of the info table layout, separate from the sync contract version stored
		/// under SyncContractVersionKey.
		/// </summary>
		private const int c_currentVersion = 3;
		/// <summary>
		/// Contract version written when the caller gives none; VerifySyncInfoTable also uses it as
		/// the schema version assumed when no version is stored.
		/// </summary>
		private const int c_defaultContractVersion = 1;

		// ReSharper disable once UnusedMember.Global
		public static void CreateSyncInfoTable(IConnector conn)
		{
			CreateSyncInfoTable(conn, DefaultSyncInfoTableName, null, null, c_defaultContractVersion);
		}

		public static void CreateSyncInfoTable(IConnector conn, int initialContractVersion)
		{
			CreateSyncInfoTable(conn, DefaultSyncInfoTableName, null, null, initialContractVersion);
		}

		// ReSharper disable once MemberCanBePrivate.Global
		public static void CreateSyncInfoTable(IConnector conn, string tableName)
		{
			CreateSyncInfoTable(conn, tableName, null, null, c_defaultContractVersion);
		}

		// ReSharper disable once UnusedMember.Global
		public static void CreateSyncInfoTableWithServerId(IConnector conn, string serverId, long maxKnownRevision)
		{
			// The stored milestone is one past the highest known revision with no item id; for
			// example maxKnownRevision 41 stores a milestone built from revision 42.
			CreateSyncInfoTable(conn, DefaultSyncInfoTableName, serverId, SyncMilestone.FromRevisionNumberAndItemId(maxKnownRevision + 1, null), c_defaultContractVersion);
		}

		public static void CreateSyncInfoTableWithServerId(IConnector conn, string serverId, long maxKnownRevision, int initialContractVersion)
		{
			CreateSyncInfoTable(conn, DefaultSyncInfoTableName, serverId, SyncMilestone.FromRevisionNumberAndItemId(maxKnownRevision + 1, null), initialContractVersion);
		}

		// ReSharper disable once UnusedMember.Global
		public static void CreateSyncInfoTableWithServerId(IConnector conn, string tableName, string serverId, long maxKnownRevision)
		{
			CreateSyncInfoTable(conn, tableName, serverId, SyncMilestone.FromRevisionNumberAndItemId(maxKnownRevision + 1, null), c_defaultContractVersion);
		}

		public static void CreateSyncItemsToPatchTable(IConnector conn)
		{
			// Id is the primary key, so the table holds at most one copy per item, and a later
			// write for the same id replaces the earlier revision.
			string sqlTable1 = @"
				create table SyncItemsToPatch (
					Id text primary key not null,
					Revision integer not null,
					Data blob not null
				);";

			conn.ExecuteNonQuery(sqlTable1);
		}
		// Returns null if not found
		public static TSyncItem ReadItemToPatch<TSyncItem>(IConnector conn, string itemId, long? revisionNumber) where TSyncItem : SyncItem, new()
		{
			// With a revision number only a row at exactly that revision matches, so a copy stored
			// at revision 7 is not returned when 8 is asked for; without one, the single row for
			// the id is used.
			byte[] json = revisionNumber.HasValue
				? conn.ExecuteScalar<byte[]>("select Data from SyncItemsToPatch where Id = @Id and Revision = @Revision", "Id", itemId, "Revision", revisionNumber.Value)
				: conn.ExecuteScalar<byte[]>("select Data from SyncItemsToPatch where Id = @Id", "Id", itemId);

			// No data yields a null result; otherwise the compressed JSON is inflated with the
			// sync input settings for TSyncItem.
			return (json != null) ? JsonUtility.FromCompressedJson<TSyncItem>(json, SyncJsonUtility.CreateInputSettings<TSyncItem>()) : null;
		}

		public static bool HasItemToPatch(IConnector conn, string itemId, long? revisionNumber)
		{
			// The query selects the constant 1, so only a matching row makes the comparison below
			// true; no value gives false.
			long? result = revisionNumber.HasValue
				? conn.ExecuteScalar<long?>("select 1 from SyncItemsToPatch where Id = @Id and Revision = @Revision", "Id", itemId, "Revision", revisionNumber.Value)
				: conn.ExecuteScalar<long?>("select 1 from SyncItemsToPatch where Id = @Id", "Id", itemId);
			return result == 1;
		}

		public static void UpdateItemToPatch<TSyncItem>(IConnector conn, TSyncItem item) where TSyncItem : SyncItem, new()
		{
			byte[] data = JsonUtility.ToCompressedJson(item, SyncJsonUtility.CreateOutputSettings<TSyncItem>());
			// insert or replace acts as an upsert on Id, replacing both the revision and the data
			// of any earlier copy of the same item.
			conn.ExecuteNonQuery("insert or replace into SyncItemsToPatch (Id, Revision, Data) values (@Id, @Revision, @Data)",
				"Id", item.Id,
				"Revision", item.RevisionNumber,
				"Data", data);
		}

		public static void ResetSyncItemsToPatch(IConnector conn)
		{
			// Empties the table but keeps it, so later UpdateItemToPatch calls still have
			// somewhere to write.
			conn.ExecuteNonQuery("delete from SyncItemsToPatch");
		}
		
		// ReSharper disable once MemberCanBePrivate.Global
		public static void SetLastKnownItemMilestone(IConnector conn, string tableName, SyncMilestone? milestone)
		{
			// A null milestone stores NULL, clearing the value while keeping the key's row.
			string value = milestone.HasValue ? milestone.Value.ToString() : null;
			SetSyncInfoValue(conn, tableName, LastKnownItemMilestoneKey, value);
		}

		internal static void VerifySyncInfoTable(IConnector conn, string tableName)
		{
			// Creating the version table only when missing lets this run both on databases made by
			// CreateSyncInfoTable and on older ones that lack it.
			const bool ifNotExists = true;
			CreateSyncInfoVersionTable(conn, tableName, ifNotExists);

			// Use getters because columns may not be populated until SetCurrentVersion has completed.
			int version = GetSyncInfoVersion(conn, tableName) ?? c_defaultContractVersion;
			// A missing version falls back to 1, so an unversioned layout is treated as the
			// oldest; the steps below chain, so a v1 table reaches v3 in a single call.
			if (version == 1)
			{
				// Upgrade from v1 to v2. Don't attempt to delete and recreate the table if it has the latest
				// "contract version" because that will cause recreation with the latest contract version, not v2.
				string clientId;
				string serverId;
				string lastKnownPermissionMilestone;
				string lastKnownItemMilestone;
				// The v1 layout keeps these four values as columns of a single row, and they are
				// copied out before the table is dropped.
				using (var reader = conn.ExecuteReader(StringUtility.FormatInvariant("select ClientId, ServerId, LastKnownPermissionMilestone, LastKnownItemMilestone from {0}", tableName)))
				{
					if (!reader.Read())
						throw new InvalidOperationException(StringUtility.FormatInvariant("Attempted to upgrade empty {0} table.", tableName));

					reader.GetValues(out clientId, out serverId, out lastKnownPermissionMilestone, out lastKnownItemMilestone);
				}

				// Dropping and recreating turns the copied columns into Key/Value rows under the
				// same table name.
				conn.ExecuteNonQuery(StringUtility.FormatInvariant("drop table {0}", tableName));
				CreateEmptySyncInfoTable(conn, tableName);
				SetSyncInfoValue(conn, tableName, ClientIdKey, clientId);
				SetSyncInfoValue(conn, tableName, ServerIdKey, serverId);
				SetSyncInfoValue(conn, tableName, LastKnownPermissionMilestoneKey, lastKnownPermissionMilestone);
				SetSyncInfoValue(conn, tableName, LastKnownItemMilestoneKey, lastKnownItemMilestone);
				version = 2;
				InsertSyncInfoVersion(conn, tableName, version);
			}

			if (version == 2)
			{
				// Upgrade from v2 to v3.
				// Can't use SqliteSyncClientRepository.ContractVersion, otherwise existing clients will upgrade
				// and start sending revision 2 when the server might not support it yet.
				SetSyncInfoValue(conn, tableName, SyncContractVersionKey, c_defaultContractVersion.ToString());
				version = c_currentVersion;
				UpdateSyncInfoVersion(conn, tableName, version);
			}

			// Any other stored version, for example 4, ends here with "Could not upgrade SyncInfo
			// from 4 to 3."
			if (version != c_currentVersion)
				throw new InvalidOperationException(StringUtility.FormatInvariant("Could not upgrade {0} from {1} to {2}.", tableName, version, c_currentVersion));
		}

		// ReSharper disable once MemberCanBePrivate.Global
		internal static string GetSyncInfoValue(IConnector conn, string tableName, string key)
		{
			// Key is the primary key, so at most one row can match.
			return conn.ExecuteScalar<string>(StringUtility.FormatInvariant("select Value from {0} where Key = @Key limit 1", tableName), "Key", key);
		}

		internal static void SetSyncInfoValue(IConnector conn, string tableName, string key, string value)
		{
			// The table name is formatted into the SQL text while key and value are bound as
			// parameters; a null value stores NULL.
			conn.ExecuteNonQuery(StringUtility.FormatInvariant("insert or replace into {0} (Key, Value) values (@Key, @Value)", tableName), "Key", key, "Value", value);
		}

		private static void CreateSyncInfoTable(IConnector conn, string tableName, string serverId, SyncMilestone? itemMilestone, int contractVersion)
		{
			// A plain create table fails if the table already exists, so this path is for fresh
			// databases; the version table below is likewise created without if not exists.
			CreateEmptySyncInfoTable(conn, tableName);

			const bool ifNotExists = false;
			CreateSyncInfoVersionTable(conn, tableName, ifNotExists);
			InsertSyncInfoVersion(conn, tableName, c_currentVersion);
			// Each new table gets a fresh client id, a Guid in "N" format: 32 hex digits with no
			// hyphens.
			SetSyncInfoValue(conn, tableName, ClientIdKey, Guid.NewGuid().ToString("N"));
			// serverId may be null here, which stores NULL until a server is known.
			SetSyncInfoValue(conn, tableName, ServerIdKey, serverId);
			// LastKnownPermissionMilestone is not written here, so no row exists for that key
			// until it is set.
			SetSyncInfoValue(conn, tableName, LastKnownItemMilestoneKey, itemMilestone.HasValue ? itemMilestone.ToString() : null);
			SetSyncInfoValue(conn, tableName, SyncContractVersionKey, contractVersion.ToString());
		}

		private static void CreateEmptySyncInfoTable(IConnector conn, string tableName)
		{
			conn.ExecuteNonQuery(StringUtility.FormatInvariant(@"
				create table {0} (
					Key text primary key not null,
					Value text
				);
			", tableName));
		}

		private static void CreateSyncInfoVersionTable(IConnector conn, string tableName, bool ifNotExists)
		{
			// With ifNotExists false the format yields "create table  SyncInfoVersion (...)",
			// which errors if the table already exists.
			conn.ExecuteNonQuery(StringUtility.FormatInvariant("create table {0} {1} (Version int not null)", ifNotExists ? "if not exists" : "", GetSyncInfoVersionTableName(tableName)));
		}

		private static int? GetSyncInfoVersion(IConnector conn, string tableName)
		{
			// The nullable result lets VerifySyncInfoTable substitute 1 when no version is stored.
			return conn.ExecuteScalar<int?>(StringUtility.FormatInvariant("select Version from {0}", GetSyncInfoVersionTableName(tableName)));
		}

		private static void InsertSyncInfoVersion(IConnector conn, string tableName, int version)
		{
			conn.ExecuteNonQuery(StringUtility.FormatInvariant("insert into {0} (Version) values (@Version)", GetSyncInfoVersionTableName(tableName)), "Version", version);
		}

		private static void UpdateSyncInfoVersion(IConnector conn, string tableName, int version)
		{
			conn.ExecuteNonQuery(StringUtility.FormatInvariant("update {0} set Version = @Version", GetSyncInfoVersionTableName(tableName)), "Version", version);
		}

		private static string GetSyncInfoVersionTableName(string tableName)
		{
			// For example, the default table SyncInfo keeps its version in SyncInfoVersion.
			return tableName + "Version";
		}
	}

}
