using System;
using System.IO;
using Lorvinix.Preferences;
using Sytato.Utility.Preferences;
using Xunit;

namespace Sync.Tests
{
	public sealed class PreferencesTests
	{
		[Fact]
		public void ValuesAreWrittenBehindAndReadBackByANewManager()
		{
			string folder = TestUtility.CreateFolder();
			using (var manager = new PreferencesManager(folder))
			{
				IPreferencesManager store = manager;
				store.SetPreferenceValue("Theme", "dark");
				manager.Preferences.SelectPreferences("Panels", "Notes").OpenPreference<int>("Width").SetValue(320);
				store.SetPreferenceValue("Gone", true);
				store.DeletePreferenceValue("Gone");
				manager.Flush();
			}

			using (var manager = new PreferencesManager(folder))
			{
				IPreferencesManager store = manager;
				Assert.Equal("dark", store.GetPreferenceValue<string>("Theme"));
				Assert.Equal(320, manager.Preferences.SelectPreferences("Panels").OpenPreference<int>("Notes", "Width").GetValue());
				Assert.False(store.GetPreferenceValue<bool>("Gone"));
			}
		}
	}
}
