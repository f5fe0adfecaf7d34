// Stand-in for the maker's data library: a SQLite database file that is created or upgraded when first opened.
using System;
using System.Data.SQLite;
using System.IO;
using Sytato.Utility.Logging;

namespace Sytato.Utility.Data
{
	/// <summary>
	/// A database file: created with createDatabase when missing, otherwise brought up to date with upgradeDatabase.
	/// When upgradeDatabase returns false the schema can't be upgraded, and the file is made again.
	/// </summary>
	public class LocalFileDatabase : IConnectorProvider
	{
		/// <summary>
		/// Opens (creating or upgrading) the database at the path; both callbacks get a connector whose connection is open.
		/// </summary>
		public LocalFileDatabase(string path, Func<string, SQLiteConnection> createConnection, Func<IConnector, bool> upgradeDatabase, Action<IConnector> createDatabase)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (createConnection == null)
				throw new ArgumentNullException("createConnection");

			m_path = path;
			m_createConnection = createConnection;

			if (File.Exists(path))
			{
				bool upgraded;
				using (IConnector connector = CreateConnector())
				using (connector.OpenConnection())
					upgraded = upgradeDatabase == null || DisableDatabaseUpgrades || upgradeDatabase(connector);
				if (upgraded)
					return;

				Log.Warn("Database {0} can't be upgraded; creating it again.", path);
				SQLiteConnection.ClearAllPools();
				File.Delete(path);
			}

			using (IConnector connector = CreateConnector())
			using (connector.OpenConnection())
			{
				if (createDatabase != null)
					createDatabase(connector);
			}
		}

		/// <summary>
		/// When true, an existing database file is opened as it is: no upgrade is attempted.
		/// </summary>
		public static bool DisableDatabaseUpgrades { get; set; }

		/// <summary>
		/// The path of the database file.
		/// </summary>
		public string Path
		{
			get { return m_path; }
		}

		public IConnector CreateConnector()
		{
			if (m_disposed)
				throw new ObjectDisposedException("LocalFileDatabase");
			return new DbConnector(m_createConnection(m_path));
		}

		public void Dispose()
		{
			m_disposed = true;
		}

		static readonly Logger Log = LogManager.GetLogger("LocalFileDatabase");

		readonly string m_path;
		readonly Func<string, SQLiteConnection> m_createConnection;
		bool m_disposed;
	}
}
