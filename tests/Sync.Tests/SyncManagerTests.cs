/*
 * Tests SyncManager, which runs SyncClients in the background, and UserEventManager, whose stored
 * event revisions report when shared data changed. The first test has the manager sync on SyncNow,
 * on a local edit once the upload delay passes, and on a raised user event picked up by
 * UserEventManager.Update. The second shows failing connections retried and then reported once.
 * The third covers UserEventManager alone. Background work is awaited by polling with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvinix.Preferences;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.Server;
using Lorvinix.Sync.Server.InMemory;
using Lorvinix.UserEvents.Client;
using Lorvinix.UserEvents.Manager;
using Services;
using Services.UserEvents;
using Xunit;
using static Sync.Tests.TestUtility;

namespace Sync.Tests
{
	public sealed class SyncManagerTests
	{
		[Fact]
		public void SyncManagerSyncsOnRequestAfterEditsAndOnUserEvents()
		{
			var events = new UserEventService();
			using (ServiceHost host = ServiceHost.Start(SyncTests.FreePort(), new Service[] { events }))
			{
				var server = new SyncServer(new InMemorySyncServerRepository<PreferencesSyncItem>());
				var other = Repository(server);
				SyncClient otherClient = Client(other, server, "other");
				other.CreateOrEditItem(Pref("theme", "dark"));
				otherClient.Sync();

				var local = Repository(server);
				var states = new List<SyncManagerState>();
				using (var userEvents = new UserEventManager(CreateFolder(), new UserEventServiceClient(host.GetServiceUri("userevents"), new UserEventServiceClientSettings())))
				{
					// With SyncDownloadInterval null, the test relies on SyncNow, the local edit
					// and the user event to trigger each sync.
					using (var manager = new SyncManager { SyncDownloadInterval = null })
					{
						// The short upload delay lets the local edit go up within WaitFor's
						// polling window. UserEventName ties this client to the preferences event.
						var settings = new SyncClientSettings { SyncUploadDelay = TimeSpan.FromMilliseconds(200), UserEventManager = userEvents, UserEventName = "preferences" };
						manager.AddClient(Client(local, server, "local", settings));
						manager.StateChanged += (sender, e) => { lock (states) states.Add(e.Value); };
						manager.Start();
						manager.SyncNow(SyncPurpose.Normal);
						WaitFor(() => local.Values() == "theme=dark");

						local.CreateOrEditItem(Pref("font", "serif", 1));
						// The other client is synced inside the poll because the manager drives
						// only the local client.
						WaitFor(() => { otherClient.Sync(); return other.Values() == "font=serif,theme=dark"; });

						other.CreateOrEditItem(Pref("theme", "light", 2));
						otherClient.Sync();
						// Raising the event on the service and then calling Update on the user
						// event manager is what brings the new theme down without a SyncNow.
						events.Raise("preferences");
						userEvents.Update();
						WaitFor(() => local.Values() == "font=serif,theme=light");
					}
				}

				// States can repeat and are raised from background work, so they are compared as a
				// distinct, ordered set under the same lock the handler takes.
				lock (states)
					Assert.Equal(new[] { SyncManagerState.Idle, SyncManagerState.Pending, SyncManagerState.Syncing, SyncManagerState.Stopped }.OrderBy(x => x), states.Distinct().OrderBy(x => x));
			}
		}

		[Fact]
		public void SyncManagerRetriesConnectionFailuresOnlyUpToItsLimit()
		{
			// Nothing is started on this free port, so every connection attempt fails.
			var uri = new Uri("http://127.0.0.1:" + SyncTests.FreePort() + "/sync/preferences/");
			var repository = new Lorvinix.Sync.Client.InMemory.InMemorySyncClientRepository<PreferencesSyncItem>(null);
			var errors = new List<Exception>();
			// Two retry attempts 50 ms apart let the manager reach Error quickly.
			using (var manager = new SyncManager { SyncDownloadInterval = null, WebExceptionRetryAttempts = 2, WebConnectRetryDelay = TimeSpan.FromMilliseconds(50) })
			{
				manager.AddClient(new SyncClient(repository, new Lorvinix.Sync.WebService.JsonSyncService<PreferencesSyncItem>(uri, "a", new Sytato.Utility.Net.WebServiceRequestSettings())));
				manager.ExceptionHandled += (sender, e) => { lock (errors) errors.Add(e.Value); };
				manager.Start();
				manager.SyncNow(SyncPurpose.Normal);
				WaitFor(() => manager.State == SyncManagerState.Error);
			}
			// The retries are not reported one by one: a single SyncClientException arrives after
			// the limit.
			Assert.IsType<SyncClientException>(errors.Single());
		}

		[Fact]
		public void UserEventManagerStoresRevisionsAndReportsChangedEvents()
		{
			var events = new UserEventService();
			using (ServiceHost host = ServiceHost.Start(SyncTests.FreePort(), new Service[] { events }))
			{
				string folder = CreateFolder();
				var client = new UserEventServiceClient(host.GetServiceUri("userevents"), new UserEventServiceClientSettings());
				events.Raise("preferences");
				events.Raise("notes");
				using (var manager = new UserEventManager(folder, client))
				{
					var updates = new List<UserEventManagerUpdate>();
					manager.Updated += (sender, e) => updates.Add(e.Value);
					// Both events raised before the manager existed count as changed on its first
					// Update.
					Assert.Equal(new[] { "notes", "preferences" }, manager.Update().ChangedEvents.OrderBy(x => x));
					Guid? revision = manager.GetEventRevision("preferences");

					Assert.Empty(manager.Update().ChangedEvents);
					events.Raise("preferences");
					Assert.Equal(new[] { "preferences" }, manager.Update().ChangedEvents);
					Assert.NotEqual(revision, manager.GetEventRevision("preferences"));
					// Updated fires on all three Update calls, including the one with no changes.
					Assert.Equal(3, updates.Count);
				}

				// A second manager on the same folder loads the stored revisions, so its first
				// Update reports no changes.
				using (var manager = new UserEventManager(folder, client))
				{
					Assert.Empty(manager.Update().ChangedEvents);
					Assert.NotNull(manager.GetEventRevision("notes"));
					// With the host stopped, Update fails, but the stored revisions are kept.
					host.Stop();
					UserEventManagerUpdate failed = manager.Update();
					Assert.False(failed.Succeeded);
					Assert.Equal(false, manager.LastUpdateSucceeded);
					Assert.NotNull(manager.GetEventRevision("notes"));
				}
			}
		}
	}
}
