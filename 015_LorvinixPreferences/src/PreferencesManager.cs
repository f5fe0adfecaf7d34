/*
 * Exposes the preferences manager publicly: both constructors forward a folder path or a connector
 * provider factory to the base, and Preferences returns the root source.
 */
using System;
using Sytato.Utility.Data;
using Sytato.Utility.Preferences;

namespace Lorvinix.Preferences
{
	public sealed class PreferencesManager : PreferencesManagerCore
	{
		public PreferencesManager( String preferencesManagerFolder )
			: base( preferencesManagerFolder )
		{
		}

		public PreferencesManager( IConnectorProviderFactory connectorProviderFactory )
			: base( connectorProviderFactory )
		{
		}

		public PreferencesSource Preferences
		{
			get { return RootPreferences; }
		}
	}
}
