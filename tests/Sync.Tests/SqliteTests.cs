/*
 * Runs CodeRepository, a client repository opened on a folder, against a SyncServer. Reopening it
 * on the same folder must keep items, unsynced edits and sync state. Large edits must travel as
 * patches, and a patch whose check does not match must be refused. Clients reach the server
 * through InMemorySyncService, and RecordingSyncService wraps it where a test inspects what was
 * uploaded or downloaded.
 */
using System;
using System.Linq;
using Lorvinix.Documents.Contracts.CodeDocs;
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
		/// <summary>
		/// Ids come from fresh Guids through the item type's own conversion, and all three tests
		/// share them.
		/// </summary>
		static readonly string s_first = CodeDocumentSyncItem.ConvertGuidToId(Guid.NewGuid());
		static readonly string s_second = CodeDocumentSyncItem.ConvertGuidToId(Guid.NewGuid());
		static readonly string s_third = CodeDocumentSyncItem.ConvertGuidToId(Guid.NewGuid());

		[Fact]
		public void SqliteRepositoryKeepsItemsAndMilestonesAcrossARestart()
		{
			var server = new SyncServer(new InMemorySyncServerRepository<CodeDocumentSyncItem>());
			string folder = CreateFolder();
			var other = new CodeRepository(CreateFolder());
			SyncClient otherClient = Client(other, server, "other");
			other.Save(s_first, "first", "one");
			other.Save(s_second, "second", "two");
			otherClient.Sync();

			var repository = new CodeRepository(folder);
			// Both items uploaded by the other client arrive in this repository's first sync.
			Assert.Equal(2, Client(repository, server, "a").Sync().DownloadSuccessCount);
			// Saved but not synced before the repository is reopened, so the next sync must still
			// upload it.
			repository.Save(s_third, "third", "three");

			// Reopening on the same folder acts as a restart. The asserts below expect the
			// unsynced third item and the sync milestones to survive it.
			repository = new CodeRepository(folder);
			other.Save(s_second, "second", "two", "edited");
			other.Delete(s_first);
			otherClient.Sync();
			SyncClientSyncResult result = Client(repository, server, "a").Sync();

			Assert.Equal(1, result.UploadSuccessCount);
			// Two downloads: the edit of the second item and the deletion of the first.
			Assert.Equal(2, result.DownloadSuccessCount);
			Assert.Equal(new[] { "two", "edited" }, repository.Get(s_second).Code);
			Assert.Null(repository.Get(s_first));
			// Changes lists each applied download as id:kind, so one Delete and one Update are
			// expected, in any order.
			Assert.Equal(new[] { s_first + ":Delete", s_second + ":Update" }.OrderBy(x => x), repository.Changes.OrderBy(x => x));
			Assert.Equal(SyncClientItemState.Synced, ((ISyncClientRepository) repository).GetSyncItemState(s_third));
		}

		[Fact]
		public void LargeItemEditsTravelAsPatchesAndABadPatchCheckIsRefused()
		{
			var server = new SyncServer(new PatchingServerRepository());
			var a = new CodeRepository(CreateFolder());
			var b = new CodeRepository(CreateFolder());
			var serviceA = new RecordingSyncService(new InMemorySyncService(server) { ClientId = "a" });
			var serviceB = new RecordingSyncService(new InMemorySyncService(server) { ClientId = "b" });
			var clientA = new SyncClient(a, serviceA);
			var clientB = new SyncClient(b, serviceB);
			// With 200 lines, a title-only rename is expected to be sent as a patch, as the
			// asserts on the last uploaded and downloaded items show.
			string[] lines = Enumerable.Range(0, 200).Select(x => "int line" + x + " = " + x + ";").ToArray();
			a.Save(s_first, "Counter", lines);
			clientA.Sync();
			clientB.Sync();

			a.Save(s_first, "Counter, renamed", lines);
			clientA.Sync();
			clientB.Sync();

			Assert.True(((CodeDocumentSyncItem) serviceA.Uploaded.Last()).IsPatch());
			Assert.True(((CodeDocumentSyncItem) serviceB.Downloaded.Last()).IsPatch());
			Assert.Equal("Counter, renamed", b.Get(s_first).Title);
			Assert.Equal(lines, b.Get(s_first).Code);

			a.Save(s_first, "Counter, final", lines);
			// The patch is built from a's newer copy against b's older one. Its check is then
			// overwritten, and it is submitted straight to the server with CanPatch set, bypassing
			// both clients.
			var badPatch = (CodeDocumentSyncItem) ((IPatchableSyncItem) a.Get(s_first)).CreatePatchFrom(b.Get(s_first));
			badPatch.PatchCheck = "00000000";
			SyncSubmitResult<SyncItem> result = server.SubmitItems(new SyncClientIds { ServerId = server.ServerId, ClientId = "a" }, new SyncItem[] { badPatch }, new SyncSubmitItemsSettings { CanPatch = true });
			Assert.Equal(SyncErrorCode.UnableToApplyPatch, result.Errors.Single().ErrorCode);
		}

		[Fact]
		public void PatchingClientsSyncAnEditBothWaysThroughTheInMemoryServer()
		{
			var server = new SyncServer(new InMemorySyncServerRepository<CodeDocumentSyncItem>());
			var a = new CodeRepository(CreateFolder());
			var b = new CodeRepository(CreateFolder());
			var serviceB = new RecordingSyncService(new InMemorySyncService(server) { ClientId = "b" });
			var clientA = new SyncClient(a, new InMemorySyncService(server) { ClientId = "a" });
			var clientB = new SyncClient(b, serviceB);
			string[] lines = Enumerable.Range(0, 200).Select(x => "int line" + x + " = " + x + ";").ToArray();
			a.Save(s_first, "Counter", lines);
			clientA.Sync();
			clientB.Sync();

			// b edits, uploads, and a downloads before a edits again, so each side both sends and
			// receives an edit. The asserts expect b's last upload to be a patch.
			b.Save(s_first, "Counter, renamed", lines);
			clientB.Sync();
			clientA.Sync();
			a.Save(s_first, "Counter, final", lines);
			clientA.Sync();
			clientB.Sync();

			Assert.True(((CodeDocumentSyncItem) serviceB.Uploaded.Last()).IsPatch());
			Assert.Equal("Counter, final", b.Get(s_first).Title);
			Assert.Equal(lines, b.Get(s_first).Code);
			// After the final round neither side has unsynced changes for the item.
			Assert.Equal(SyncClientItemState.Synced, ((ISyncClientRepository) a).GetSyncItemState(s_first));
			Assert.Equal(SyncClientItemState.Synced, ((ISyncClientRepository) b).GetSyncItemState(s_first));
		}
	}
}
