/*
 * Keeps a local SQLite record of each user event's revision in step with a web service and reports
 * which events changed. An update sends the stored ETag to the service; a fresh response is merged
 * into the Events table, and the new ETag is saved in the same transaction. Updates run either on
 * the caller's thread through Update or on a lazily created background thread. That thread is
 * woken by UpdateNow or by the background interval, and stopped in Dispose. All thread flags are
 * guarded by m_lock and signalled with Monitor.Pulse.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Threading;
using Sytato.Utility;
using Sytato.Utility.Data;
using Sytato.Utility.Logging;
using Sytato.Utility.Net;
using Lorvinix.UserEvents.Client;
using Lorvinix.UserEvents.Contracts.Json;

namespace Lorvinix.UserEvents.Manager {
	public sealed class UserEventManager : DisposableService {
		/// <summary>
		/// Opens or creates the database file in an existing folder and loads the last saved ETag,
		/// which is null for a new database. A missing folder throws instead of being created.
		/// </summary>
		public UserEventManager(string userEventManagerFolder, UserEventServiceClient userEventServiceClient) {
			if (userEventManagerFolder == null)
				throw new ArgumentNullException("userEventManagerFolder");

			m_lock = new object();
			m_userEventServiceClient = userEventServiceClient;
			m_backgroundUpdateTimeout = TimeSpan.FromMinutes(1);

			Log.Info("Opening UserEventManager in {0}.", userEventManagerFolder);

			DirectoryInfo directory = new DirectoryInfo(userEventManagerFolder);
			if (!directory.Exists)
				throw new InvalidOperationException("UserEventManager folder does not exist: " + userEventManagerFolder);

			var path = Path.Combine(directory.FullName, c_databaseName);
			m_database = new LocalFileDatabase(path, CreateDefaultConnection, c => UpgradeDatabase(c, path), CreateDatabase);

			using (IConnector connector = m_database.CreateConnector()) {
				using (connector.OpenConnection())
					m_eTag = connector.ExecuteScalar<string>("select ETag from WebServiceInfo");
			}
		}

		public UserEventManager(IConnectorProviderFactory connectorProviderFactory, UserEventServiceClient userEventServiceClient) {
			if (connectorProviderFactory == null)
				throw new ArgumentNullException("connectorProviderFactory");

			m_lock = new object();
			m_userEventServiceClient = userEventServiceClient;
			m_backgroundUpdateTimeout = TimeSpan.FromMinutes(1);

			// Backups made during an upgrade are named from the factory's BasePath combined with
			// the database name.
			m_database = connectorProviderFactory.GetProviderForPath(c_databaseName, CreateDefaultConnection, c => UpgradeDatabase(c, Path.Combine(connectorProviderFactory.BasePath, c_databaseName)), CreateDatabase);

			using (IConnector connector = m_database.CreateConnector()) {
				using (connector.OpenConnection())
					m_eTag = connector.ExecuteScalar<string>("select ETag from WebServiceInfo");
			}
		}

		public bool IsBackgroundUpdateEnabled {
			get {
				lock (m_lock) {
					return m_isBackgroundUpdateEnabled;
				}
			}
			// Starts the worker thread on first use. The pulse makes a waiting thread restart its
			// wait, now with or without the interval.
			set {
				lock (m_lock) {
					CreateThreadIfNecessary();
					m_isBackgroundUpdateEnabled = value;
					Monitor.Pulse(m_lock);
				}
			}
		}

		public TimeSpan BackgroundUpdateTimeout {
			get {
				lock (m_lock) {
					return m_backgroundUpdateTimeout;
				}
			}
			// The new interval applies to the next wait. The pulse ends the current wait, and
			// because no update was requested, the thread just waits again.
			set {
				lock (m_lock) {
					m_backgroundUpdateTimeout = value;
					Monitor.Pulse(m_lock);
				}
			}
		}

		public bool? LastUpdateSucceeded {
			get { return m_lastUpdateSucceeded; }
		}

		/// <summary>
		/// Runs an update synchronously on the caller's thread, independent of the background
		/// thread.
		/// </summary>
		public UserEventManagerUpdate Update() {
			return DoUpdate();
		}

		/// <summary>
		/// Requests one update from the background thread without waiting for it. The flag is
		/// cleared once the thread takes it.
		/// </summary>
		public void UpdateNow() {
			lock (m_lock) {
				CreateThreadIfNecessary();
				m_shouldUpdate = true;
				Monitor.Pulse(m_lock);
			}
		}

		public Guid? GetEventRevision(string eventName) {
			using (IConnector connector = m_database.CreateConnector()) {
				using (connector.OpenConnection()) {
					return connector.ExecuteScalar<Guid?>("select Revision from Events where Name = @Name", "Name", eventName);
				}
			}
		}

		public event EventHandler<GenericEventArgs<UserEventManagerUpdate>> Updated;

		/// <summary>
		/// Sets the shutdown flag and joins the thread before disposing the database. This keeps a
		/// running update from using a disposed connector.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				if (disposing) {
					if (m_thread != null) {
						lock (m_lock) {
							m_shouldShutDown = true;
							Monitor.Pulse(m_lock);
						}

						m_thread.Join();
						m_thread = null;
					}

					DisposableUtility.Dispose(ref m_database);
				}
			}
			finally {
				base.Dispose(disposing);
			}
		}

		private void CreateThreadIfNecessary() {
			if (m_thread == null) {
				m_thread = new Thread(ThreadProc) {
					Name = "UserEventManager",
				};
				m_thread.Start();
			}
		}

		/// <summary>
		/// Each pass waits for a pulse, or for the interval if background updates are enabled.
		/// Otherwise it waits forever (-1 ms). Example: enabled with the default 1 minute and no
		/// pulses, Wait returns false after a minute, timeout is true, and an update runs. The
		/// update runs outside the lock so that setters and Dispose are not blocked.
		/// </summary>
		private void ThreadProc() {
			for (;;) {
				bool shouldUpdate;
				lock (m_lock) {
					if (m_shouldShutDown)
						break;

					bool timeout = false;
					// A request made while an update was running is handled at once, without
					// waiting.
					if (!m_shouldUpdate)
						timeout = !Monitor.Wait(m_lock, m_isBackgroundUpdateEnabled ? m_backgroundUpdateTimeout : TimeSpan.FromMilliseconds(-1));

					if (m_shouldShutDown)
						break;

					shouldUpdate = m_shouldUpdate || timeout;
					m_shouldUpdate = false;
				}

				if (shouldUpdate)
					DoUpdate();
			}
		}

		/// <summary>
		/// Only WebServiceException is caught. It leaves succeeded false and the database
		/// untouched. A NotModified reply counts as success with no changed events.
		/// </summary>
		private UserEventManagerUpdate DoUpdate() {
			bool succeeded = false;
			List<string> changedEvents = new List<string>();
			UserEventsDto response = null;
			string eTag = null;

			try {
				using (LogUtility.TimedDebug(Log, "Getting user events.")) {
					var request = m_userEventServiceClient.GetEvents(m_eTag);

					if (!request.NotModified) {
						response = request.OK;

						eTag = request.ETag;
					}
				}
				succeeded = true;
			}
			catch (WebServiceException e) {
				Log.Error("Error downloading user events: {0}", e.Message);
				ApplicationUtility.LogException(e, "Error downloading user events.");
			}

			// Events missing from the response keep their stored rows. Only new events and events
			// whose revision differs are written and reported.
			if (response != null) {
				using (IConnector connector = m_database.CreateConnector()) {
					using (connector.OpenConnection()) {
						using (connector.BeginTransaction()) {
							foreach (KeyValuePair<string, UserEventValueDto> userEvent in response.Events.EmptyIfNull()) {
								Guid newRevision = userEvent.Value.Revision;

								string eventName = userEvent.Key;

								Guid? oldRevision = connector.ExecuteScalar<Guid?>("select Revision from Events where Name = @Name", "Name", eventName);
								if (oldRevision != null) {
									if (oldRevision != newRevision) {
										connector.ExecuteNonQuery("update Events set Revision = @Revision where Name = @Name", "Name", eventName, "Revision", newRevision);

										changedEvents.Add(eventName);
									}
								}
								else {
									connector.ExecuteNonQuery("insert or replace into Events (Name, Revision) values (@Name, @Revision)", "Name", eventName, "Revision", newRevision);

									changedEvents.Add(eventName);
								}
							}

							// WebServiceInfo holds the single row inserted by CreateDatabase, so
							// this updates that row. The cached ETag changes before the commit.
							connector.ExecuteNonQuery("update WebServiceInfo set ETag = @ETag", "ETag", eTag);

							m_eTag = eTag;

							connector.CommitTransaction();
						}
					}
				}
			}

			var update1 = new UserEventManagerUpdate {
				Succeeded = succeeded,
				ChangedEvents = changedEvents.AsReadOnly()
			};

			// Updated is raised on whichever thread ran the update.
			m_lastUpdateSucceeded = succeeded;
			EventHandlerUtility.Raise(Updated, this, update1);

			return update1;
		}

		/// <summary>
		/// The busy timeout is one day, so a locked database makes calls wait rather than fail
		/// quickly.
		/// </summary>
		private static SQLiteConnection CreateDefaultConnection(string dataSource) {
			var builder = new SQLiteConnectionStringBuilder {
				DataSource = dataSource,
				DefaultTimeout = c_sqliteTimeoutInSeconds,
				JournalMode = SQLiteJournalModeEnum.Truncate
			};

			return new SQLiteConnection(builder.ConnectionString);
		}

		private static bool UpgradeDatabase(IConnector conn, string databasePath) {
			// Reads the stored version, runs the step below, and backs up the file under the
			// version number.
			return LocalFileDatabaseUtility.UpgradeDatabase(conn, c_currentSchemaVersion, GetSchemaVersion, UpgradeDatabase, version => LocalFileDatabaseUtility.BackUpDatabaseFile(databasePath, version.ToString(CultureInfo.InvariantCulture)));
		}

		private static int GetSchemaVersion(IConnector conn) {
			// SQLite returns integer columns as 64-bit values, so the value is read as long and
			// narrowed.
			return (int) conn.ExecuteScalar<long>("select Version from Info");
		}

		/// <summary>
		/// Builds the current schema, writes the version, and adds the single WebServiceInfo row
		/// with a null ETag.
		/// </summary>
		private static void CreateDatabase(IConnector conn) {
			using (conn.BeginTransaction()) {
				conn.ExecuteNonQuery(@"
					create table Info (
						Version integer not null
					);

					create table Events (
						Name text not null primary key,
						Revision guid
					);

					create table WebServiceInfo (
						ETag text
					);
					");

				conn.ExecuteNonQuery("insert into Info (Version) values (@Version)", "Version", c_currentSchemaVersion);

				conn.ExecuteNonQuery("insert into WebServiceInfo (ETag) values (@ETag)", "ETag", null);

				conn.CommitTransaction();
			}
		}

		/// <summary>
		/// Version 1 is rebuilt by copying its rows into a new Events table keyed on Name, then set
		/// directly to the current version. Any other version returns false, meaning no step is
		/// known.
		/// </summary>
		private static bool UpgradeDatabase(IConnector conn, int schemaVersion) {
			switch (schemaVersion) {
				case 1: {
					using (conn.BeginTransaction()) {
						conn.ExecuteNonQuery(@"
						alter table Events rename to Events_Old;

						create table Events (
							Name text not null primary key,
							Revision guid
						);

						insert into Events (Name, Revision) select Name, Revision from Events_Old;

						drop table Events_Old;
						");

						conn.ExecuteNonQuery("update Info set Version = @Version", "Version", c_currentSchemaVersion);

						conn.CommitTransaction();
					}
				}
				return true;

				default:
					return false;
			}
		}

		#region Schema 

		/// <summary>
		/// Raising this requires adding a matching case to UpgradeDatabase and changing
		/// CreateDatabase.
		/// </summary>
		private const int c_currentSchemaVersion = 2;

		#endregion

		private const string c_databaseName = "UserEventManager.db";

		private const int c_sqliteTimeoutInSeconds = 60 * 60 * 24; // one day

		/// <summary>
		/// Guards the thread, interval and flag fields, and is the monitor used for Wait and Pulse.
		/// </summary>
		private readonly object m_lock;
		private readonly UserEventServiceClient m_userEventServiceClient;
		private IConnectorProvider m_database;
		private Thread m_thread;
		private bool m_isBackgroundUpdateEnabled;
		private TimeSpan m_backgroundUpdateTimeout;
		private bool m_shouldShutDown;
		private bool m_shouldUpdate;

		private string m_eTag;
		/// <summary>
		/// Null until the first update finishes. It is read without the lock.
		/// </summary>
		private bool? m_lastUpdateSucceeded;

		private static readonly Logger Log = LogManager.GetLogger("UserEventManager");
	}

	/// <summary>
	/// Result of one update: whether the download succeeded, and the names of events inserted or
	/// given a new revision.
	/// </summary>
	public sealed class UserEventManagerUpdate {
		public bool Succeeded { get; internal set; }

		public System.Collections.ObjectModel.ReadOnlyCollection<string> ChangedEvents { get; internal set; }
	}
}
