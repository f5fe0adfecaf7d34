using System;
using System.Linq;
using Lorvinix.Sync;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.Client.InMemory;
using Lorvinix.Sync.Patch;
using Lorvinix.Sync.Server;
using Lorvinix.Sync.Server.InMemory;
using Xunit;
using static Sync.Tests.TestUtility;

namespace Sync.Tests
{
	public sealed class SqliteTests
	{
		[Fact]
		public void SqliteRepositoryKeepsItemsAndMilestonesAcrossARestart()
		{
			var server = new SyncServer(new InMemorySyncServerRepository<NoteItem>());
			string folder = CreateFolder();
			var other = new NoteRepository(CreateFolder());
			SyncClient otherClient = Client(other, server, "other");
			other.Save("n1", "first", "one");
			other.Save("n2", "second", "two");
			otherClient.Sync();

			var repository = new NoteRepository(folder);
			Assert.Equal(2, Client(repository, server, "a").Sync().DownloadSuccessCount);
			repository.Save("n3", "third", "three");

			repository = new NoteRepository(folder);
			other.Save("n2", "second", "two, edited");
			other.Delete("n1");
			otherClient.Sync();
			SyncClientSyncResult result = Client(repository, server, "a").Sync();

			Assert.Equal(1, result.UploadSuccessCount);
			Assert.Equal(2, result.DownloadSuccessCount);
			Assert.Equal("two, edited", repository.Get("n2").Body);
			Assert.Null(repository.Get("n1"));
			Assert.Equal(new[] { "n1:Delete", "n2:Update" }, repository.Changes.OrderBy(x => x));
			Assert.Equal(SyncClientItemState.Synced, ((ISyncClientRepository) repository).GetSyncItemState("n3"));
		}

		[Fact]
		public void LargeItemEditsTravelAsPatchesAndABadPatchCheckIsRefused()
		{
			var server = new SyncServer(new PatchingServerRepository());
			var a = new NoteRepository(CreateFolder());
			var b = new NoteRepository(CreateFolder());
			var serviceA = new RecordingSyncService(new InMemorySyncService(server) { ClientId = "a" });
			var serviceB = new RecordingSyncService(new InMemorySyncService(server) { ClientId = "b" });
			var clientA = new SyncClient(a, serviceA);
			var clientB = new SyncClient(b, serviceB);
			string body = string.Concat(Enumerable.Range(0, 400).Select(x => "line " + x + ";"));
			a.Save("n1", "Sermon", body);
			clientA.Sync();
			clientB.Sync();

			a.Save("n1", "Sermon notes", body);
			clientA.Sync();
			clientB.Sync();

			var up = (NoteItem) serviceA.Uploaded.Last();
			Assert.True(up.IsPatch());
			Assert.True(((NoteItem) serviceB.Downloaded.Last()).IsPatch());
			Assert.Equal("Sermon notes", b.Get("n1").Title);
			Assert.Equal(body, b.Get("n1").Body);

			a.Save("n1", "Sermon notes, final", body);
			NoteItem badPatch = ((IPatchableSyncItem) a.Get("n1")).CreatePatchFrom(b.Get("n1")) as NoteItem;
			badPatch.PatchCheck = "00000000";
			SyncSubmitResult<SyncItem> result = server.SubmitItems(new SyncClientIds { ServerId = server.ServerId, ClientId = "a" }, new SyncItem[] { badPatch }, new SyncSubmitItemsSettings { CanPatch = true });
			Assert.Equal(SyncErrorCode.UnableToApplyPatch, result.Errors.Single().ErrorCode);
		}
	}
}
