/*
 * Exercises the sync protocol with preference items. Two InMemorySyncClientRepository clients talk
 * to a SyncServer either in process or over HTTP through JsonSyncService. Other tests cover the
 * server's validation of submitted batches, StatelessSyncClient, and the archive mapping in
 * SyncServerArchiveUtility. Each sync test edits one repository, syncs the editor before the
 * reader, and compares the reader's sorted id=value string. FreePort here is also used by the
 * other test classes to pick a port for ServiceHost.
 */
using System;
using System.Linq;
using Lorvinix.Preferences;
using Lorvinix.Sync;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.Server;
using Lorvinix.Sync.Server.Database;
using Lorvinix.Sync.Server.InMemory;
using Lorvinix.Sync.WebService;
using Services;
using Services.Sync;
using Sytato.Utility.Net;
using Xunit;
using static Sync.Tests.TestUtility;

namespace Sync.Tests
{
	public sealed class SyncTests
	{
		[Fact]
		public void NewEditedAndDeletedItemsReachTheOtherClient()
		{
			var server = new SyncServer(new InMemorySyncServerRepository<PreferencesSyncItem>());
			var a = Repository(server);
			var b = Repository(server);
			SyncClient clientA = Client(a, server, "a");
			SyncClient clientB = Client(b, server, "b");

			a.CreateOrEditItem(Pref("theme", "dark"));
			a.CreateOrEditItem(Pref("font", "serif"));
			a.CreateOrEditItem(Pref("size", "12"));
			Assert.Equal(3, clientA.Sync().UploadSuccessCount);
			// Each client syncs once, and the three uploads from a become three downloads for b.
			Assert.Equal(3, clientB.Sync().DownloadSuccessCount);
			Assert.Equal("font=serif,size=12,theme=dark", b.Values());

			a.CreateOrEditItem(Pref("theme", "light", 1));
			// A deletion with a later timestamp removes size from b; the minute only needs to be
			// later than the first edit's.
			a.CreateOrEditItem(Pref("size", null, 1, deleted: true));
			clientA.Sync();
			clientB.Sync();
			Assert.Equal("font=serif,theme=light", b.Values());
		}

		[Fact]
		public void ConflictsAreResolvedByTheServerRules()
		{
			var server = new SyncServer(new InMemorySyncServerRepository<PreferencesSyncItem>());
			var a = Repository(server);
			var b = Repository(server);
			SyncClient clientA = Client(a, server, "a");
			SyncClient clientB = Client(b, server, "b");
			a.CreateOrEditItem(Pref("theme", "dark"));
			a.CreateOrEditItem(Pref("font", "serif"));
			clientA.Sync();
			clientB.Sync();

			// both edit theme: the later edit wins; b deletes font that a edited: the live copy wins
			a.CreateOrEditItem(Pref("theme", "blue", 5));
			a.CreateOrEditItem(Pref("font", "sans", 5));
			b.CreateOrEditItem(Pref("theme", "green", 9));
			b.CreateOrEditItem(Pref("font", null, 9, deleted: true));
			// Three syncs: a uploads, b uploads its conflicting edits and receives the server's
			// result, then a downloads that result so both sides match.
			clientA.Sync();
			clientB.Sync();
			clientA.Sync();

			Assert.Equal("font=sans,theme=green", a.Values());
			Assert.Equal("font=sans,theme=green", b.Values());
		}

		[Fact]
		public void ClientsSyncOverHttpThroughTheStandIn()
		{
			using (ServiceHost host = ServiceHost.Start(FreePort(), new Service[] { new SyncService() }))
			{
				Uri uri = new Uri(host.GetServiceUri("sync"), "preferences/");
				// These repositories take a null server id instead of one from a SyncServer
				// object, since no server object exists in this test.
				var a = new Lorvinix.Sync.Client.InMemory.InMemorySyncClientRepository<PreferencesSyncItem>(null);
				var b = new Lorvinix.Sync.Client.InMemory.InMemorySyncClientRepository<PreferencesSyncItem>(null);
				// Only a's service compresses request content, so both compressed and plain
				// requests are exercised.
				var serviceA = new JsonSyncService<PreferencesSyncItem>(uri, "a", new WebServiceRequestSettings()) { CompressesRequestContent = true };
				var clientA = new SyncClient(a, serviceA);
				var clientB = new SyncClient(b, new JsonSyncService<PreferencesSyncItem>(uri, "b", new WebServiceRequestSettings()));

				a.CreateOrEditItem(Pref("theme", "dark"));
				a.CreateOrEditItem(Pref("font", "serif"));
				clientA.Sync();
				clientB.Sync();
				Assert.Equal("font=serif,theme=dark", b.Values());

				b.CreateOrEditItem(Pref("theme", "light", 1));
				b.CreateOrEditItem(Pref("font", null, 1, deleted: true));
				clientB.Sync();
				clientA.Sync();
				// Deleting font on b leaves only theme on a.
				Assert.Equal("theme=light", a.Values());

				// a batch naming one item twice is refused with 400, which the service reports as a client exception
				Assert.Throws<SyncClientException>(() => serviceA.SubmitItems(new SyncItem[] { Pref("x", "1"), Pref("x", "2") }, new SyncSubmitItemsSettings()));
			}
		}

		[Fact]
		public void ServerRefusesBatchesWithoutModifiedDateOrWithDuplicateIds()
		{
			var server = new SyncServer(new InMemorySyncServerRepository<PreferencesSyncItem>());
			var clientIds = new SyncClientIds { ServerId = server.ServerId, ClientId = "a" };
			// No ModifiedDate is set; the server refuses this item alone and still accepts the
			// rest of the batch.
			var undated = new PreferencesSyncItem { Id = "theme", Value = "dark" };

			SyncSubmitResult<SyncItem> result = server.SubmitItems(clientIds, new SyncItem[] { undated, Pref("font", "serif") }, new SyncSubmitItemsSettings());

			Assert.Equal(new[] { "font" }, result.SuccessfulItemIds);
			Assert.Equal("theme", result.Errors.Single().SubmittedItemId);
			// Duplicate ids in one batch make the server throw ArgumentException rather than
			// report a per-item error.
			Assert.Throws<ArgumentException>(() => server.SubmitItems(clientIds, new SyncItem[] { Pref("a", "1"), Pref("a", "2") }, new SyncSubmitItemsSettings()));
		}

		[Fact]
		public void StatelessClientGetsAndUpdatesItemsInOneCallEach()
		{
			var server = new SyncServer(new InMemorySyncServerRepository<PreferencesSyncItem>());
			var client = new StatelessSyncClient<PreferencesSyncItem>(new Lorvinix.Sync.Client.InMemory.InMemorySyncService(server) { ClientId = "web" });

			// The -5 is an offset in hours: the asserts expect the stored ModifiedDate to carry a
			// -5 hour offset and the batch to create revision 1.
			UpdateItemsResult result = client.UpdateItems(new[] { Pref("theme", "dark"), Pref("font", "serif") }, -5);
			Assert.Equal(1, result.NewRevisionNumber);
			Assert.Equal("dark", (string) client.GetItem("theme").Value);
			Assert.Equal(TimeSpan.FromHours(-5), client.GetItem("theme").ModifiedDate.Value.Offset);

			PreferencesSyncItem font = client.GetItem("font");
			font.IsDeleted = true;
			// Updating an item marked deleted removes it, so neither the full list nor a lookup by
			// id returns it.
			client.UpdateItem(font, null);
			Assert.Equal(new[] { "theme" }, client.GetAllItems().Select(x => x.Id));
			Assert.Null(client.GetItem("font"));
		}

		[Fact]
		public void AnArchivedRevisionReadsBackWithTheRowsBookkeeping()
		{
			var item = Pref("theme", "dark");
			// Revision 7 and user id "42" go into the row; the assert expects the user id stored
			// as the int 42.
			ArchiveRow row = SyncServerArchiveUtility.CreateArchiveFromSyncItem<ArchiveRow>(item, 7, new SyncClientIds { ClientId = "a", UserId = "42" });
			// The row's date is shifted by a minute, showing that the read-back item takes its
			// ModifiedDate from the row's column.
			row.ModifiedDate = row.ModifiedDate.AddMinutes(1);

			PreferencesSyncItem read = SyncServerArchiveUtility.CreateSyncItemFromArchive<PreferencesSyncItem>(row);

			Assert.Equal(new object[] { "theme", "dark", 7L, item.ModifiedDate.Value.AddMinutes(1), 42 }, new object[] { read.Id, (string) read.Value, read.RevisionNumber, read.ModifiedDate, row.UserId });
			// Archiving leaves the source item's RevisionNumber unset; the number lives only in
			// the row and the item read back from it.
			Assert.Null(item.RevisionNumber);
		}

		/// <summary>
		/// Minimal entity implementing the archive interface with plain auto-properties.
		/// </summary>
		sealed class ArchiveRow : ISyncServerArchivedEntity
		{
			public string SyncId { get; set; }
			public int UserId { get; set; }
			public string ClientId { get; set; }
			public DateTimeOffset ModifiedDate { get; set; }
			public long RevisionNumber { get; set; }
			public bool IsDeleted { get; set; }
			public byte[] CompressedJson { get; set; }
			public DateTime UploadDate { get; set; }
		}

		internal static int FreePort()
		{
			// Binding to port 0 lets the OS pick an unused port, which is read back and released
			// for the caller to bind.
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
