using System;
using System.IO;
using Sytato.Utility.Data;
using Sytato.Utility.Preferences;

namespace Lorvinix.Preferences
{
	public abstract partial class PreferencesManagerCore
	{
		/// <summary>
		/// Opens (creating or upgrading) the preferences database in the folder; the hook runs in each upgrade step.
		/// </summary>
		protected PreferencesManagerCore( String preferencesManagerFolder, Action<IConnector, Int32> databaseUpgradeHook )
		{
			if (preferencesManagerFolder == null)
				throw new ArgumentNullException( "preferencesManagerFolder" );

			Log.Info( "Opening PreferencesManager in {0}.", preferencesManagerFolder );

			DirectoryInfo directory = new DirectoryInfo( preferencesManagerFolder );
			if (!directory.Exists)
				throw new InvalidOperationException( "PreferencesManager folder does not exist: " + preferencesManagerFolder );

			String path = Path.Combine( directory.FullName, c_strDatabaseName );
			m_database = new LocalFileDatabase( path, CreateDefaultConnection, c => UpgradeDatabase( c, path, databaseUpgradeHook ), CreateDatabase );
			m_thread = new DatabaseWriterThread<String>( m_database, CommitPreferences );
			m_rootPreferences = new PreferencesSource( this );
		}

		/// <summary>
		/// Opens (creating or upgrading) the preferences database through the factory; the hook runs in each upgrade step.
		/// </summary>
		protected PreferencesManagerCore( IConnectorProviderFactory connectorProviderFactory, Action<IConnector, Int32> databaseUpgradeHook )
		{
			if (connectorProviderFactory == null)
				throw new ArgumentNullException( "connectorProviderFactory" );

			m_database = connectorProviderFactory.GetProviderForPath( c_strDatabaseName, CreateDefaultConnection, c => UpgradeDatabase( c, Path.Combine( connectorProviderFactory.BasePath, c_strDatabaseName ), databaseUpgradeHook ), CreateDatabase );
			m_thread = new DatabaseWriterThread<String>( m_database, CommitPreferences );
			m_rootPreferences = new PreferencesSource( this );
		}

		private const String c_strDatabaseName = "Preferences.db";
	}
}
