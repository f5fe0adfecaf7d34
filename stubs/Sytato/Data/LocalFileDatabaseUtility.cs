// Stand-in for the maker's data library: schema upgrades one version at a time, and backups of a database file.
using System;
using System.IO;

namespace Sytato.Utility.Data
{
	/// <summary>
	/// Schema upgrades and backups of database files.
	/// </summary>
	public static partial class LocalFileDatabaseUtility
	{
		/// <summary>
		/// Upgrades the schema one step at a time until it reaches currentVersion; each step sets the stored version itself.
		/// The file is backed up (under the version found) before the first step. Returns false when a version can't be upgraded.
		/// </summary>
		public static bool UpgradeDatabase(IConnector conn, int currentVersion, Func<IConnector, int> getSchemaVersion, Func<IConnector, int, bool> upgradeOneStep, Action<int> backUp)
		{
			int version = getSchemaVersion(conn);
			if (version == currentVersion)
				return true;
			if (version > currentVersion)
				return false;

			if (backUp != null)
				backUp(version);

			while (version < currentVersion)
			{
				if (!upgradeOneStep(conn, version))
					return false;

				int newVersion = getSchemaVersion(conn);
				if (newVersion <= version)
					return false;
				version = newVersion;
			}
			return version == currentVersion;
		}

		/// <summary>
		/// Copies the database file beside itself, named with the suffix ("Prefs.db" becomes "Prefs.db.24.bak").
		/// </summary>
		public static void BackUpDatabaseFile(string databasePath, string suffix)
		{
			if (File.Exists(databasePath))
				File.Copy(databasePath, databasePath + "." + suffix + ".bak", true);
		}
	}
}
