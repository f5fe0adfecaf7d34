/*
 * These helpers support the sync tests. A SQLite client repository keeps code documents in one
 * Code table, plus the sync tables that patching needs. A server repository keeps every revision
 * in one in-memory list and asks for patches on download. A wrapper around a sync service records
 * what is uploaded and downloaded. Client edits write rows with SyncState 1 and raise
 * item-modified; the sync base class then reads and writes rows through the overrides on
 * Connector. On the server, each data context shares the one revision list. A context's
 * StartNewRevision must come before AddRevision and Finish.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Lorvinix.Sync;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.Client.Database;
using Lorvinix.Sync.Client.Sqlite;
using Lorvinix.Sync.Patch;
using Lorvinix.Sync.Server;
using Lorvinix.Sync.Server.Database;
using System.Collections.ObjectModel;
using Lorvinix.Documents.Contracts.CodeDocs;
using Sytato.Utility.Json;
using Sytato.Utility;
using Sytato.Utility.Data;
using Sytato.Utility.Threading;

namespace Sync.Tests
{
	/// <summary>
	/// A SQLite client repository of 013's code documents that patches.
	/// </summary>
	sealed class CodeRepository : SqliteSyncClientRepository<CodeDocumentSyncItem>
	{
		/// <summary>
		/// Code.db is opened in the given folder; the last callback creates the Code table and the
		/// sync info and items-to-patch tables.
		/// </summary>
		public CodeRepository(string folder)
		{
			m_database = new LocalFileDatabase(Path.Combine(folder, "Code.db"), path => new SQLiteConnection("Data Source=" + path), c => true, c =>
			{
				// The column names must match ItemSchema below; Lines holds the code lines as a
				// JSON array.
				c.ExecuteNonQuery("create table Code (Id text primary key, Title text, Lines text, Modified text, IsDeleted bool not null, SyncState int not null, SyncRevision integer)");
				SqliteSyncClientRepositoryUtility.CreateSyncInfoTable(c);
				SqliteSyncClientRepositoryUtility.CreateSyncItemsToPatchTable(c);
			});
		}

		/// <summary>
		/// Insert-or-replace keeps an existing row's SyncRevision through the subquery, so a
		/// re-saved item keeps its revision and a new item gets null. It writes the same SyncState
		/// value as Delete.
		/// </summary>
		public void Save(string id, string title, params string[] lines)
		{
			using (IConnector c = m_database.CreateConnector())
			using (c.OpenConnection())
				c.ExecuteNonQuery("insert or replace into Code values (@Id, @Title, @Lines, @Modified, 0, 1, (select SyncRevision from Code where Id = @Id))", "Id", id, "Title", title, "Lines", JsonUtility.ToJson(lines), "Modified", DateTimeOffset.Now.ToIso8601());
			// Raised after the write's connection is disposed, so the sync base class sees the
			// saved row.
			RaiseItemModified();
		}

		/// <summary>
		/// Marks the row deleted instead of removing it, so the deletion can still be uploaded; an
		/// unknown ID changes no rows but still raises the event.
		/// </summary>
		public void Delete(string id)
		{
			using (IConnector c = m_database.CreateConnector())
			using (c.OpenConnection())
				c.ExecuteNonQuery("update Code set IsDeleted = 1, SyncState = 1, Modified = @Modified where Id = @Id", "Id", id, "Modified", DateTimeOffset.Now.ToIso8601());
			RaiseItemModified();
		}

		public List<string> Changes { get; } = new List<string>();

		/// <summary>
		/// Records each change as "id:Kind" so tests can compare plain strings.
		/// </summary>
		protected override void ReportChangedItems(System.Collections.ObjectModel.ReadOnlyCollection<SyncItemChange> changes) => Changes.AddRange(changes.Select(x => x.ItemId + ":" + x.Kind));

		public CodeDocumentSyncItem Get(string id) => (CodeDocumentSyncItem) ((ISyncClientRepository) this).GetSyncItem(id);

		protected override IConnector CreateConnector() => m_database.CreateConnector();

		protected override SqliteSyncClientRepositoryItemSchema ItemSchema => new SqliteSyncClientRepositoryItemSchema
		{
			TableName = "Code", IdColumnName = "Id", StateColumnName = "SyncState", RevisionNumberColumnName = "SyncRevision", IsDeletedColumnName = "IsDeleted",
		};

		/// <summary>
		/// The new row holds only its ID and state and is marked deleted; Title, Lines and Modified
		/// stay null until UpdateItem writes them.
		/// </summary>
		protected override void CreateItem(string itemId, SyncClientItemState itemState) =>
			Connector.ExecuteNonQuery("insert into Code (Id, IsDeleted, SyncState) values (@Id, 1, @State)", "Id", itemId, "State", (int) itemState);

		protected override CodeDocumentSyncItem ReadItem(string itemId)
		{
			using (var reader = Connector.ExecuteReader("select Title, Lines, Modified, IsDeleted, SyncRevision from Code where Id = @Id", "Id", itemId))
			{
				if (!reader.Read())
					return null;
				// The revision is read as a nullable long because rows that were never synced have
				// a null SyncRevision.
				reader.GetValues(out string title, out string lines, out string modified, out bool isDeleted, out long? revision);
				// Null Lines and Modified columns become a null Code and a null ModifiedDate.
				return new CodeDocumentSyncItem { Id = itemId, Title = title, Code = lines == null ? null : JsonUtility.FromJson<ReadOnlyCollection<string>>(lines), ModifiedDate = modified == null ? (DateTimeOffset?) null : DateTimeOffsetUtility.ParseIso8601(modified), IsDeleted = isDeleted, RevisionNumber = revision };
			}
		}

		/// <summary>
		/// Writes every column, state included; a null Code is stored as SQL null, not as JSON.
		/// </summary>
		protected override void UpdateItem(CodeDocumentSyncItem item, SyncClientItemState itemState) =>
			Connector.ExecuteNonQuery("update Code set Title = @Title, Lines = @Lines, Modified = @Modified, IsDeleted = @IsDeleted, SyncRevision = @Revision, SyncState = @State where Id = @Id",
				"Id", item.Id, "Title", item.Title, "Lines", item.Code == null ? null : JsonUtility.ToJson(item.Code), "Modified", item.ModifiedDate?.ToIso8601(), "IsDeleted", item.IsDeleted, "Revision", item.RevisionNumber, "State", (int) itemState);

		/// <summary>
		/// Unlike Delete, this removes the row outright.
		/// </summary>
		protected override void DeleteItem(string itemId) => Connector.ExecuteNonQuery("delete from Code where Id = @Id", "Id", itemId);

		protected override bool SupportsPatchingCore() => true;

		/// <summary>
		/// Patch bases go through the items-to-patch table created with the database.
		/// </summary>
		protected override CodeDocumentSyncItem ReadItemToPatch(string itemId, long? revisionNumber) => SqliteSyncClientRepositoryUtility.ReadItemToPatch<CodeDocumentSyncItem>(Connector, itemId, revisionNumber);

		protected override void UpdateItemToPatch(CodeDocumentSyncItem item) => SqliteSyncClientRepositoryUtility.UpdateItemToPatch(Connector, item);

		readonly LocalFileDatabase m_database;
	}

	/// <summary>
	/// 017's SimpleSyncServerRepository over revisions kept in memory, making patches for downloads.
	/// </summary>
	sealed class PatchingServerRepository : SimpleSyncServerRepository<CodeDocumentSyncItem>
	{
		/// <summary>
		/// Each context gets the same list, so revisions last as long as the repository, across
		/// submits and downloads.
		/// </summary>
		protected override ISimpleSyncServerDataContext<CodeDocumentSyncItem> CreateDataContext(SyncServerDataContextPurpose purpose) => new Context(m_revisions);

		protected override bool ShouldCreatePatches() => true;

		/// <summary>
		/// The server never resolves conflicts itself.
		/// </summary>
		protected override bool TryResolveConflictCore(SyncClientIds clientIds, SyncConflict<CodeDocumentSyncItem> conflict) => false;

		protected override string GetServerNameCore() => "memory";

		readonly List<Revision> m_revisions = new List<Revision>();

		/// <summary>
		/// ModifiedDate and RevisionNumber read through Value, so every stored item must carry
		/// both; AddRevision sets the revision number.
		/// </summary>
		sealed class Revision : ISimpleSyncServerEntity
		{
			public CodeDocumentSyncItem Item { get; set; }
			public string ClientId { get; set; }
			public bool IsDeleted => Item.IsDeleted;
			public DateTimeOffset ModifiedDate => Item.ModifiedDate.Value;
			public long RevisionNumber => Item.RevisionNumber.Value;
			public string GetSyncItemId() => Item.Id;
		}

		sealed class Context : ISimpleSyncServerDataContext<CodeDocumentSyncItem>, ISimpleSyncServerRevisionScope<CodeDocumentSyncItem>
		{
			public Context(List<Revision> revisions)
			{
				m_revisions = revisions;
			}

			public string GetServerId() => "memory";

			public ISimpleSyncServerEntity GetCurrentRevision(string userId, string itemId) => Latest(itemId, long.MaxValue);

			/// <summary>
			/// Only an exact revision matches; the stored item is cloned, so callers cannot change
			/// what is kept.
			/// </summary>
			public CodeDocumentSyncItem GetSyncItem(string itemId, long revisionNumber, string userId) => m_revisions.Where(x => x.Item.Id == itemId && x.RevisionNumber == revisionNumber).Select(x => x.Item.Clone()).FirstOrDefault();

			/// <summary>
			/// The patch base is the newest revision at or below the given number.
			/// </summary>
			public CodeDocumentSyncItem GetSyncItemForPatching(string itemId, long maxRevisionNumber, string userId) => Latest(itemId, maxRevisionNumber)?.Item.Clone();

			public bool CanCreateItem(string userId, CodeDocumentSyncItem item, out SyncError syncError)
			{
				syncError = null;
				return true;
			}

			public bool CanEditItem(string userId, CodeDocumentSyncItem item, ISimpleSyncServerEntity entity, out SyncError syncError) => CanCreateItem(userId, item, out syncError);

			public ISimpleSyncServerRevisionScope<CodeDocumentSyncItem> StartNewRevision(SyncClientIds clientIds)
			{
				// Revision numbers count across all items. With revisions 1 and 2 already stored,
				// the next is 3, and every item added in this scope gets 3.
				m_newRevisionNumber = m_revisions.Count == 0 ? 1 : m_revisions.Max(x => x.RevisionNumber) + 1;
				return this;
			}

			/// <summary>
			/// IDs with no revision are dropped from the result.
			/// </summary>
			public IEnumerable<ISimpleSyncServerEntity> GetItemEntities(SyncClientIds clientIds, IEnumerable<string> itemIds) => itemIds.Select(x => Latest(x, long.MaxValue)).Where(x => x != null).ToList();

			/// <summary>
			/// Permissions are not tracked, so this returns null and revision 0.
			/// </summary>
			public IEnumerable<SyncPermission> GetLatestPermissions(SyncClientIds clientIds, long earliestRevisionNumber, out long currentRevisionNumber)
			{
				currentRevisionNumber = 0;
				return null;
			}

			public IEnumerable<ISimpleSyncServerEntity> GetLatestItemEntities(SyncClientIds clientIds, long earliestRevisionNumber, out long currentRevisionNumber)
			{
				currentRevisionNumber = m_revisions.Count == 0 ? 0 : m_revisions.Max(x => x.RevisionNumber);
				// Each stored revision maps to its item's latest Revision object, and Distinct
				// removes the repeats. For example, with A at 1 and 3 and B at 2, an earliest
				// number of 3 returns only A at 3.
				return m_revisions.Select(x => Latest(x.Item.Id, long.MaxValue)).Distinct().Where(x => x.RevisionNumber >= earliestRevisionNumber).ToList();
			}

			public CodeDocumentSyncItem CreateSyncItemFromRevision(ISimpleSyncServerEntity entity) => ((Revision) entity).Item.Clone();

			public bool IsExpired => false;

			/// <summary>
			/// The submitted item is cloned before it is stamped with the new number, so the
			/// caller's object stays unchanged.
			/// </summary>
			public void AddRevision(ISimpleSyncServerEntity itemEntity, CodeDocumentSyncItem syncItem, SyncClientIds clientIds)
			{
				CodeDocumentSyncItem item = syncItem.Clone();
				item.RevisionNumber = m_newRevisionNumber;
				m_revisions.Add(new Revision { Item = item, ClientId = clientIds.ClientId });
				m_successfulItemIds.Add(item.Id);
			}

			/// <summary>
			/// Reports the number of this revision and every ID added through this context.
			/// </summary>
			public SyncServerRevisionResult Finish() => new SyncServerRevisionResult { NewRevisionNumber = m_newRevisionNumber, SuccessfulItemIds = m_successfulItemIds.AsReadOnly() };

			public void Dispose()
			{
			}

			/// <summary>
			/// Returns null when the item has no revision at or below the limit.
			/// </summary>
			Revision Latest(string itemId, long maxRevisionNumber) => m_revisions.Where(x => x.Item.Id == itemId && x.RevisionNumber <= maxRevisionNumber).OrderByDescending(x => x.RevisionNumber).FirstOrDefault();

			readonly List<Revision> m_revisions;
			readonly List<string> m_successfulItemIds = new List<string>();
			long m_newRevisionNumber;
		}
	}

	/// <summary>
	/// Passes calls to a sync service and keeps the items that went up and came down.
	/// </summary>
	sealed class RecordingSyncService : ISyncService
	{
		public RecordingSyncService(ISyncService service)
		{
			m_service = service;
		}

		public List<SyncItem> Uploaded { get; } = new List<SyncItem>();

		public List<SyncItem> Downloaded { get; } = new List<SyncItem>();

		public string ServerId => m_service.ServerId;

		public void Connect(IWorkState state) => m_service.Connect(state);

		public void Disconnect(IWorkState state) => m_service.Disconnect(state);

		/// <summary>
		/// Items are recorded before forwarding, so they appear in Uploaded even if the submit
		/// fails.
		/// </summary>
		public SyncSubmitResult<SyncItem> SubmitItems(IEnumerable<SyncItem> items, SyncSubmitItemsSettings settings, IWorkState state)
		{
			Uploaded.AddRange(items);
			return m_service.SubmitItems(items, settings, state);
		}

		public SyncLatestItemsResult<SyncItem> GetLatestItems(SyncMilestones milestones, SyncLatestItemsSettings settings, IWorkState state)
		{
			SyncLatestItemsResult<SyncItem> result = m_service.GetLatestItems(milestones, settings, state);
			// Downloaded gets the items only after the inner call returns a result.
			Downloaded.AddRange(result.Items.EmptyIfNull());
			return result;
		}

		readonly ISyncService m_service;
	}
}
