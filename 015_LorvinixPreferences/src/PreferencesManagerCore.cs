/*
 * Stores JSON-serialized preference values in a SQLite Preferences table and exposes them to a
 * sync client. Writes go first into m_cache, keyed by a legal sync id. Only the first pending
 * write for an id is posted to m_thread. CommitPreferences later copies the latest cached value
 * into the table and drops the cache entry once that value is stored. Reads consult the cache
 * before the database, so pending writes and deletes are visible at once, and the nested
 * repository maps the same table onto sync items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using Sytato.Utility;
using Sytato.Utility.Data;
using Sytato.Utility.Json;
using Sytato.Utility.Logging;
using Sytato.Utility.Preferences;
using Lorvinix.Sync;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.Client.Sqlite;
using Newtonsoft.Json.Linq;

namespace Lorvinix.Preferences
{
	public abstract partial class PreferencesManagerCore : DisposableService, IPreferencesManager
	{
		private static readonly Logger Log = LogManager.GetLogger("PreferencesManager");

		/// <summary>
		/// Passes a no-op upgrade hook, so schema upgrade steps do no extra work.
		/// </summary>
		protected PreferencesManagerCore( string preferencesManagerFolder )
			: this( preferencesManagerFolder, delegate( IConnector x, int y ) { } )
		{
		}

		protected PreferencesManagerCore( IConnectorProviderFactory connectorProviderFactory )
			: this( connectorProviderFactory, delegate( IConnector x, int y ) { } )
		{
		}

		/// <summary>
		/// Each call builds a new repository, and each one subscribes to PreferencesCommitted on
		/// this manager.
		/// </summary>
		public ISyncClientRepository CreateSyncClientRepository()
		{
			return new OurSyncClientRepository( this );
		}

		/// <summary>
		/// Delegates to the writer thread's Flush; BeginSyncCore calls this so cached writes reach
		/// the table before a sync reads it.
		/// </summary>
		public void Flush()
		{
			m_thread.Flush();
		}

		protected PreferencesSource RootPreferences
		{
			get { return m_rootPreferences; }
		}

		/// <summary>
		/// The writer thread is disposed before the connector provider, and base.Dispose runs in
		/// the finally even if either of those throws.
		/// </summary>
		protected override void Dispose( Boolean disposing )
		{
			try
			{
				if (disposing)
				{
					DisposableUtility.Dispose( ref m_thread );
					DisposableUtility.Dispose( ref m_database );
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// A cached entry wins over the database even when it is null, so a pending delete returns
		/// default(T) without a query. A stored value that fails to deserialize is logged and also
		/// yields default(T).
		/// </summary>
		T IPreferencesManager.GetPreferenceValue<T>( String key )
		{
			var keyId = SyncUtility.CreateLegalIdFromText( key );

			String stringValue;
			var found = false;
			lock (m_lock)
			{
				found = m_cache.TryGetValue( keyId, out stringValue );
			}

			if (!found)
			{
				using (var conn = m_database.CreateConnector())
				using ( conn.OpenConnection() )
				{
					// Only rows with IsDeleted = 0 match, so a deleted or missing key gives null
					// here.
					stringValue = conn.ExecuteScalar<String>( c_strSqlGetPreferences, "SyncId", keyId );
				}
			}

			var t = default(T);
			if (stringValue != null)
			{
				try
				{
					t = JsonUtility.FromJson<T>( stringValue );
				}
				catch (Newtonsoft.Json.JsonSerializationException ex)
				{
					ApplicationUtility.LogException( ex, "Unable to load preference '{0}' from: {1}.", key, stringValue );
					Log.Error( "Unable to load preference {0}: {1}", key, ex.Message );
				}
			}

			return t;
		}

		void IPreferencesManager.SetPreferenceValue<T>( String key, T value )
		{
			var safeValue = JsonUtility.ToJson( value );
			CacheAndPostData( key, safeValue );
		}

		void IPreferencesManager.DeletePreferenceValue( String key )
		{
			CacheAndPostData( key, null );
		}

		/// <summary>
		/// These are public delegate fields rather than events; the sync repository raises them
		/// with the ids about to change and the ids that changed.
		/// </summary>
		public EventHandler<GenericEventArgs<ReadOnlyCollection<String>>> KeysDownloading;

		public EventHandler<GenericEventArgs<ReadOnlyCollection<String>>> KeysDownloaded;

		/// <summary>
		/// Raised at most once per CommitPreferences call, and only if some row actually changed;
		/// each repository turns it into RaiseItemModified.
		/// </summary>
		internal event EventHandler PreferencesCommitted;

		/// <summary>
		/// A null jsonValue marks a delete. An id is posted only if it is not already pending;
		/// later writes just replace the cached value for the pending commit. Example: set A, set
		/// B, then delete before the commit posts once, and the commit sees null.
		/// </summary>
		private void CacheAndPostData( String key, String jsonValue )
		{
			var keyId = SyncUtility.CreateLegalIdFromText( key );

			var postData = false;
			lock (m_lock)
			{
				postData = !m_cache.ContainsKey( keyId );
				m_cache[keyId] = jsonValue;
			}

			if (postData)
			{
				m_thread.PostData( keyId );
			}
		}

		/// <summary>
		/// Each id must still be in m_cache, since only this method removes entries; every pass for
		/// an id runs in its own transaction.
		/// </summary>
		private void CommitPreferences( IConnector conn, String[] syncIds )
		{
			var raisePrefsCommitted = false;
			using (conn.OpenConnection())
			{
				foreach (var syncId in syncIds)
				{
					var done = false;
					// Repeats until the committed value still matches the cache. A write that
					// arrives during the transaction is not posted again, so this loop is what
					// stores the newer value.
					while (!done)
					{
						using (conn.BeginTransaction())
						{
							String jsonValue;
							lock (m_lock)
							{
								jsonValue = m_cache[syncId];
							}
							if (jsonValue == null)
							{
								var rowCount = conn.ExecuteNonQuery( c_strSqlDeletePreferences, "SyncId", syncId, "Modified", DateTimeOffsetUtility.ToIso8601( DateTimeOffset.Now ), "SyncStateModified", 1 );
								// The update only touches live rows, so 1 means a live preference
								// became deleted; a missing or already deleted row gives 0 and no
								// event.
								if (rowCount == 1)
									raisePrefsCommitted = true;
							}
							else
							{
								String dbJsonValue = null;
								Boolean? dbDeleted = null;
								long? dbSyncRevision = null;
								using (var reader = conn.ExecuteReader( c_strSqlGetItemContent, "SyncId", syncId ))
								{
									if (reader.Read())
									{
										// Column indexes follow c_strSqlGetItemContent: 1 is
										// Prefs, 3 IsDeleted, 4 SyncRevision.
										dbJsonValue = reader.GetValue<String>( 1 );
										dbDeleted =  reader.GetValue<Boolean>( 3 );
										dbSyncRevision = reader.GetValue<long?>( 4 );
									}
								}

								// Skips the write when the stored text already matches and the row
								// is live; the insert-or-replace keeps the row's SyncRevision and
								// sets IsDeleted back to 0.
								if (dbJsonValue != jsonValue || dbDeleted == true)
								{
									Verify.IsTrue( 1 == conn.ExecuteNonQuery(
										c_strSqlInsertOrReplacePreferences,
										"SyncId", syncId,
										"Prefs", jsonValue,
										"Modified", DateTimeOffsetUtility.ToIso8601( DateTimeOffset.Now ),
										"SyncStateModified", 1,
										"SyncRevision", dbSyncRevision
									));
									raisePrefsCommitted = true;
								}
							}
							conn.CommitTransaction();
							lock (m_lock)
							{
								// The entry is removed only when no newer value replaced it while
								// this transaction ran.
								if (jsonValue == m_cache[syncId])
								{
									m_cache.Remove( syncId );
									done = true;
								}
							}
						}
					}
				}
			}

			// Raised after the connection is released and outside m_lock.
			if (raisePrefsCommitted)
				EventHandlerUtility.Raise( PreferencesCommitted, this );
		}

		/// <summary>
		/// Adapts the Preferences table to the generic SQLite sync repository through the manager's
		/// connector provider.
		/// </summary>
		private sealed class OurSyncClientRepository : SqliteSyncClientRepository<PreferencesSyncItem>
		{
			public OurSyncClientRepository( PreferencesManagerCore preferencesManager )
			{
				m_preferencesManager = preferencesManager;
				m_preferencesManager.PreferencesCommitted += delegate { RaiseItemModified(); };
			}

			protected override IConnector CreateConnector()
			{
				return m_preferencesManager.m_database.CreateConnector();
			}

			/// <summary>
			/// Builds a new schema object on every get; it names the columns the base class reads
			/// and writes.
			/// </summary>
			protected override SqliteSyncClientRepositoryItemSchema ItemSchema
			{
				get
				{
					return new SqliteSyncClientRepositoryItemSchema()
					{
						TableName = "Preferences",
						IdColumnName = "SyncId",
						StateColumnName = "SyncState",
						RevisionNumberColumnName = "SyncRevision",
						IsDeletedColumnName = "IsDeleted",
					};
				}
			}

			/// <summary>
			/// Inserts a placeholder row with Prefs 'null' and IsDeleted 1, so GetPreferenceValue
			/// ignores it until UpdateItem fills it in.
			/// </summary>
			protected override void CreateItem( String itemId, SyncClientItemState itemState )
			{
				if (Connector.ExecuteNonQuery(  PreferencesManagerCore.c_strSqlInsertNewItem,  "SyncId",  itemId,  "SyncState",  (Int32)itemState,  "Modified",  DateTimeOffsetUtility.ToIso8601( DateTimeOffset.Now ) ) != 1)
				{
					throw new InvalidOperationException( "Unable to add item." );
				}
			}

			/// <summary>
			/// Reads the five columns in query order and returns null when no row has this id.
			/// </summary>
			protected override PreferencesSyncItem ReadItem( String itemId )
			{
				using (var dr = Connector.ExecuteReader( c_strSqlGetItemContent, "SyncId", itemId ))
				{
					if (dr.Read())
					{
						String syncId;
						String prefs;
						String modified;
						bool isDeleted;
						long? syncRevision;
						dr.GetValues( out syncId, out prefs, out modified, out isDeleted, out syncRevision );

						return new PreferencesSyncItem()
						{
							Id = syncId,
							Value = JsonUtility.FromJson<JToken>( prefs ),
							ModifiedDate = DateTimeOffsetUtility.ParseIso8601( modified ),
							IsDeleted = isDeleted,
							RevisionNumber = syncRevision,
						};
					}
				}

				return null;
			}

			/// <summary>
			/// Requires ModifiedDate; throws unless the update hits exactly one row.
			/// </summary>
			protected override void UpdateItem( PreferencesSyncItem item, SyncClientItemState itemState )
			{
				Verify.IsTrue( item.ModifiedDate.HasValue );
				var rowCount = Connector.ExecuteNonQuery( c_strSqlSetItemContent,
					"SyncId", item.Id,
					"Prefs", JsonUtility.ToJson( item.Value ),
					"Modified", DateTimeOffsetUtility.ToIso8601( item.ModifiedDate.Value ),
					"IsDeleted", (Boolean)item.IsDeleted,
					"SyncRevision", (Int64?)item.RevisionNumber,
					"SyncState", (Int32)itemState );
				if (rowCount != 1)
				{
					throw new InvalidOperationException( "Unable to set item content." );
				}
			}

			/// <summary>
			/// Removes the row outright, unlike the soft delete in CommitPreferences, and throws
			/// unless exactly one row went away.
			/// </summary>
			protected override void DeleteItem( String itemId )
			{
				if (Connector.ExecuteNonQuery( c_strSqlRemoveItem, "SyncId", itemId ) != 1)
				{
					throw new InvalidOperationException( "Unable to remove item." );
				}
			}

			/// <summary>
			/// Flushes the manager's pending cached writes after the base setup, so the sync works
			/// on stored rows.
			/// </summary>
			protected override void BeginSyncCore()
			{
				base.BeginSyncCore();

				m_preferencesManager.Flush();
			}

			protected override void ReportChangingItems( ReadOnlyCollection<String> changingItemIds )
			{
				EventHandlerUtility.Raise( m_preferencesManager.KeysDownloading, m_preferencesManager, changingItemIds );
			}

			protected override void ReportChangedItems( ReadOnlyCollection<String> changedItemIds )
			{
				EventHandlerUtility.Raise( m_preferencesManager.KeysDownloaded, m_preferencesManager, changedItemIds );
			}

			private readonly PreferencesManagerCore m_preferencesManager;
		}

		private const String c_strSqlGetPreferences = "select Prefs from Preferences where SyncId = @SyncId and IsDeleted = 0;";
		/// <summary>
		/// The replace depends on the unique Preferences_SyncId index to find an existing row with
		/// the same SyncId.
		/// </summary>
		private const String c_strSqlInsertOrReplacePreferences = "insert or replace into Preferences (SyncId, Prefs, Modified, IsDeleted, SyncState, SyncRevision) values (@SyncId, @Prefs, @Modified, 0, @SyncStateModified, @SyncRevision);";
		private const String c_strSqlDeletePreferences = "update Preferences set IsDeleted = 1, Modified = @Modified, SyncState = @SyncStateModified where SyncId = @SyncId and IsDeleted = 0;";

		private const String c_strSqlGetVersion = "select Version from Info;";

		private const String c_strSqlInsertVersion = "insert into Info (Version) values (@Version);";

		private const String c_strSqlInsertClientId = "insert into SyncInfo (ClientId) values (@ClientId);";

		private const String c_strSqlGetItemContent = "select SyncId, Prefs, Modified, IsDeleted, SyncRevision from Preferences where SyncId = @SyncId;";

		private const String c_strSqlSetItemContent = "update Preferences set Prefs = @Prefs, Modified = @Modified, IsDeleted = @IsDeleted, SyncRevision = @SyncRevision, SyncState = @SyncState where SyncId = @SyncId;";

		private const String c_strSqlInsertNewItem = "insert into Preferences (SyncId, Prefs, SyncState, Modified, IsDeleted) values (@SyncId, 'null', @SyncState, @Modified, 1);";

		private const String c_strSqlRemoveItem = "delete from Preferences where SyncId = @SyncId;";

		private const String c_strSqlCreateTables = @"
			create table Info (
				Version integer not null
			);

			create table SyncInfo (
				ClientId text,
				ServerId text,
				LastKnownPermissionMilestone text,
				LastKnownItemMilestone text
			);

			create table Preferences (
				SyncId text not null,
				Prefs text not null,
				Modified text,
				IsDeleted bool not null,
				SyncState int not null,
				SyncRevision integer
				);

			create unique index Preferences_SyncId on Preferences(SyncId);
			";
		/// <summary>
		/// The version CreateDatabase writes and the target of the upgrade steps below.
		/// </summary>
		private const Int32 c_currentSchemaVersion = 25;

		/// <summary>
		/// DefaultTimeout is in seconds: 24 * 60 * 60 = 86400, so a locked database is waited on
		/// for up to a day; the rollback journal is truncated rather than deleted.
		/// </summary>
		private static SQLiteConnection CreateDefaultConnection( String dataSource )
		{
			var connectionStringBuilder = new SQLiteConnectionStringBuilder()
			{
				DataSource = dataSource,
				DefaultTimeout = 24 * 60 * 60,
				JournalMode = SQLiteJournalModeEnum.Truncate
			};

			return new SQLiteConnection( connectionStringBuilder.ConnectionString );
		}

		/// <summary>
		/// Creates the schema, records the current version and a new client id (a GUID in 32-digit
		/// "N" form) in one transaction.
		/// </summary>
		private static void CreateDatabase( IConnector conn )
		{
			using (var tx = conn.BeginTransaction())
			{
				conn.ExecuteNonQuery( c_strSqlCreateTables );

				conn.ExecuteNonQuery( c_strSqlInsertVersion, "Version", c_currentSchemaVersion );

				conn.ExecuteNonQuery( c_strSqlInsertClientId, "ClientId", Guid.NewGuid().ToString( "N" ) );

				conn.CommitTransaction();
			}
		}

		/// <summary>
		/// Hands the version reader, the single-step upgrade below and a backup callback to
		/// LocalFileDatabaseUtility; the backup is tagged with the version number formatted in the
		/// invariant culture.
		/// </summary>
		private static Boolean UpgradeDatabase( IConnector conn, String databasePath, Action<IConnector, Int32> databaseUpgradeHook )
		{
			return LocalFileDatabaseUtility.UpgradeDatabase( conn, c_currentSchemaVersion, GetSchemaVersion, ( c, n ) => UpgradeDatabase( c, n, databaseUpgradeHook ), version => LocalFileDatabaseUtility.BackUpDatabaseFile( databasePath, version.ToString( CultureInfo.InvariantCulture ) ) );
		}

		/// <summary>
		/// SQLite returns integers as Int64; this narrows the value to Int32.
		/// </summary>
		private static Int32 GetSchemaVersion( IConnector conn )
		{
			return (Int32)conn.ExecuteScalar<Int64>( c_strSqlGetVersion );
		}

		/// <summary>
		/// Each case moves exactly one version forward in its own transaction and calls the hook
		/// with the old version before committing, so the hook's changes commit or roll back with
		/// that step. Any other version, including 25, returns false. Example: a version 23 file
		/// reaches 24 on one call and 25 on the next.
		/// </summary>
		private static Boolean UpgradeDatabase( IConnector conn, Int32 schemaVersion, Action<IConnector, Int32> databaseUpgradeHook )
		{
			Int32 n = schemaVersion;
			switch (n)
			{
			case 21:
				using (conn.BeginTransaction())
				{
					conn.ExecuteNonQuery( @"
						create unique index Preferences_SyncId on Preferences(SyncId);
						update Info set Version = 22;" );
					databaseUpgradeHook( conn, schemaVersion );
					conn.CommitTransaction();
					return true;
				}
			case 22:
				using (conn.BeginTransaction())
				{
					// The index is dropped first because SQLite keeps it on the renamed table,
					// where it would clash with the index recreated on the new one; every copied
					// row gets IsDeleted 0.
					conn.ExecuteNonQuery( @"
						drop index Preferences_SyncId;

						alter table Preferences rename to Preferences_Old;

						create table Preferences (
							SyncId text not null,
							Prefs text not null,
							Modified text,
							IsDeleted bool not null,
							SyncState int not null,
							SyncRevision integer
							);

						insert into Preferences (SyncId, Prefs, Modified, IsDeleted, SyncState, SyncRevision)
						select SyncId, Prefs, Modified, 0, SyncState, SyncRevision
						from Preferences_Old;

						drop table Preferences_Old;

						create unique index Preferences_SyncId on Preferences(SyncId);

						update Info set Version = 23;" );
					databaseUpgradeHook( conn, schemaVersion );
					conn.CommitTransaction();
					return true;
				}
			case 23:
				using (conn.BeginTransaction())
				{
					conn.ExecuteNonQuery( @"
						update Info set Version = 24;" );
					databaseUpgradeHook( conn, schemaVersion );
					conn.CommitTransaction();
					return true;
				}
			case 24:
				using (conn.BeginTransaction())
				{
					conn.ExecuteNonQuery( @"
						update Info set Version = 25;" );
					databaseUpgradeHook( conn, schemaVersion );
					conn.CommitTransaction();
					return true;
				}
			default:
				return false;
			}
		}

		/// <summary>
		/// Guards m_cache, which both callers and CommitPreferences use.
		/// </summary>
		private readonly object m_lock = new object();
		/// <summary>
		/// Pending writes keyed by sync id, where a null value is a pending delete. An entry lives
		/// from its first write until a commit stores a matching value.
		/// </summary>
		private readonly Dictionary<String, String> m_cache = new Dictionary<String, String>();
		private readonly PreferencesSource m_rootPreferences;
		private IConnectorProvider m_database;
		private DatabaseWriterThread<String> m_thread;
	}
}
