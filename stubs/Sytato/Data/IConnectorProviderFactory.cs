// Stand-in for the maker's data library: gives connector providers for database files under one folder.
using System;
using System.Data.SQLite;

namespace Sytato.Utility.Data
{
	/// <summary>
	/// Gives connector providers for database files under <see cref="BasePath"/>.
	/// </summary>
	public interface IConnectorProviderFactory
	{
		/// <summary>
		/// The folder the relative paths are under.
		/// </summary>
		string BasePath { get; }

		/// <summary>
		/// Gets a provider for the database at the relative path, created or upgraded as <see cref="LocalFileDatabase"/> does.
		/// </summary>
		IConnectorProvider GetProviderForPath(string relativePath, Func<string, SQLiteConnection> createConnection, Func<IConnector, bool> upgradeDatabase, Action<IConnector> createDatabase);
	}
}
