/*
 * Checks that a PreferencesManager keeps values in its folder, so a second manager opened on the
 * same folder reads them back. It also checks that preferences set in one manager's folder reach
 * another manager through the sync service hosted over HTTP. That second test builds each
 * SyncClient from a manager's CreateSyncClientRepository and always syncs the writer before the
 * reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvinix.Preferences;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.WebService;
using Services;
using Services.Sync;
using Sytato.Utility.Net;
using Sytato.Utility.Preferences;
using Xunit;
using static Sync.Tests.TestUtility;

namespace Sync.Tests
{
	public sealed class PreferencesTests
	{
		[Fact]
		public void ValuesAreWrittenBehindAndReadBackByANewManager()
		{
			string folder = CreateFolder();
			using (var manager = new PreferencesManager(folder))
			{
				IPreferencesManager store = manager;
				store.SetPreferenceValue("Theme", "dark");
				// The read-back selects only Panels and passes Notes and Width to OpenPreference,
				// so the test expects both ways of splitting the path to name the same value.
				manager.Preferences.SelectPreferences("Panels", "Notes").OpenPreference<int>("Width").SetValue(320);
				store.SetPreferenceValue("Gone", true);
				store.DeletePreferenceValue("Gone");
				// Flush pushes the pending writes out before this manager is disposed and the
				// folder is reopened.
				manager.Flush();
			}

			using (var manager = new PreferencesManager(folder))
			{
				IPreferencesManager store = manager;
				Assert.Equal("dark", store.GetPreferenceValue<string>("Theme"));
				Assert.Equal(320, manager.Preferences.SelectPreferences("Panels").OpenPreference<int>("Notes", "Width").GetValue());
				// A deleted value reads back as the type's default, false for bool.
				Assert.False(store.GetPreferenceValue<bool>("Gone"));
			}
		}

		[Fact]
		public void PreferencesOfOneFolderReachAnotherThroughTheStandIn()
		{
			using (ServiceHost host = ServiceHost.Start(SyncTests.FreePort(), new Service[] { new SyncService() }))
			{
				Uri uri = new Uri(host.GetServiceUri("sync"), "preferences/");
				using (var a = new PreferencesManager(CreateFolder()))
				using (var b = new PreferencesManager(CreateFolder()))
				{
					var syncA = new SyncClient(a.CreateSyncClientRepository(), new JsonSyncService<PreferencesSyncItem>(uri, "a", new WebServiceRequestSettings()));
					var syncB = new SyncClient(b.CreateSyncClientRepository(), new JsonSyncService<PreferencesSyncItem>(uri, "b", new WebServiceRequestSettings()));
					Preference<string> theme = a.Preferences.OpenPreference<string>("Theme");
					theme.SetValue("dark");
					a.Preferences.OpenPreference<int>("Size").SetValue(12);
					syncA.Sync();
					syncB.Sync();
					Assert.Equal("dark", b.Preferences.OpenPreference<string>("Theme").GetValue());
					Assert.Equal(12, b.Preferences.OpenPreference<int>("Size").GetValue());

					var downloaded = new List<string>();
					// Subscribed only after the first round, so it records just the keys that the
					// second round downloads.
					b.KeysDownloaded += (sender, e) => downloaded.AddRange(e.Value);
					theme.SetValue("light");
					((IPreferencesManager) a).DeletePreferenceValue("Size");
					syncA.Sync();
					syncB.Sync();
					Assert.Equal("light", b.Preferences.OpenPreference<string>("Theme").GetValue());
					// Deleting Size on a makes b read the int default, 0, after syncing.
					Assert.Equal(0, b.Preferences.OpenPreference<int>("Size").GetValue());
					Assert.Equal(new[] { "Size", "Theme" }, downloaded.OrderBy(x => x));
				}
			}
		}
	}
}
