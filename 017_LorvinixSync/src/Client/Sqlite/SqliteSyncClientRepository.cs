/*
 * Keeps client-side sync bookkeeping in a SQLite database. Key/value sync metadata (client id,
 * server id, server revision, milestones, contract version) lives in a sync info table. Each
 * item's sync state and revision number are columns of the item table that ItemSchema describes.
 * OpenConnection must run first, because it creates the connector every other method uses;
 * transactions from BeginTransaction are committed through CommitTransaction and disposed when
 * their scope ends. Subclasses supply the connector, the schema and, if needed, the conversions
 * between item ids and database ids.
 */
using System;
using Sytato.Utility;
using Sytato.Utility.Data;
using Newtonsoft.Json;
using Lorvinix.Sync.Client.Database;
using Lorvinix.Sync.Client.Sqlite;

namespace Lorvinix.Sync.Client.Sqlite
{
  public abstract class SqliteSyncClientRepository<TSyncItem> : DatabaseSyncClientRepository<TSyncItem> where TSyncItem : SyncItem
  {
    protected IConnector Connector { get { return m_connector; } }
    protected virtual string SyncInfoTableName { get { return "SyncInfo"; } }
    protected abstract SqliteSyncClientRepositoryItemSchema ItemSchema { get; }

    /// <summary>
    /// Each call creates a new connector and connection and stores them in fields; disposing the
    /// returned scope runs CloseConnection, which disposes both.
    /// </summary>
    protected sealed override Scope OpenConnection()
    {
      m_connector = this.CreateConnector();
      m_connection = m_connector.OpenConnection();

      // at this time, it's very important that we verify the existing sync information (if any) matches the current version so we
      // don't mistakenly send the wrong information to the server
      if (!m_syncInfoVerified)
      {
        // Verification runs in its own committed transaction, before any caller transaction
        // exists.
        using (m_connector.BeginTransaction())
        {
          SqliteSyncClientRepositoryUtility.VerifySyncInfoTable(m_connector, this.SyncInfoTableName);
          m_connector.CommitTransaction();
        }
        // The flag is set only after the commit, so if verification throws, the next open tries
        // again; once set, later opens on this instance skip the check.
        m_syncInfoVerified = true;
      }
      return Scope.Create(this.CloseConnection);
    }

    void CloseConnection()
    {
      // The connection is disposed before the connector that opened it.
      DisposableUtility.Dispose(ref m_connection);
      DisposableUtility.Dispose(ref m_connector);
    }

    protected sealed override Scope BeginTransaction()
    {
      // Only the latest transaction is held, and EndTransaction disposes that one.
      m_transaction = m_connector.BeginTransaction();
      return Scope.Create(this.EndTransaction);
    }

    void EndTransaction()
    {
      DisposableUtility.Dispose(ref m_transaction);
    }

    protected sealed override void CommitTransaction()
    {
      m_connector.CommitTransaction();
    }

    protected int GetExistingSyncContractVersion()
    {
      string version = SqliteSyncClientRepositoryUtility.GetSyncInfoValue(m_connector, this.SyncInfoTableName, "SyncContractVersion");
      // int.Parse throws if the stored value is missing or not a whole number.
      return int.Parse(version);
    }

    protected void SetExistingSyncContractVersion(int version)
    {
      SqliteSyncClientRepositoryUtility.SetSyncInfoValue(m_connector, this.SyncInfoTableName, "SyncContractVersion", version.ToString());
    }

    protected sealed override string GetDatabaseId()
    {
      return SqliteSyncClientRepositoryUtility.GetSyncInfoValue(m_connector, this.SyncInfoTableName, "ClientId");
    }

    protected sealed override string GetServerId()
    {
      return SqliteSyncClientRepositoryUtility.GetSyncInfoValue(m_connector, this.SyncInfoTableName, "ServerId");
    }

    protected sealed override void SetServerId(string serverId)
    {
      SqliteSyncClientRepositoryUtility.SetSyncInfoValue(m_connector, this.SyncInfoTableName, "ServerId", serverId);
    }

    protected sealed override string ReadServerRevision()
    {
      return SqliteSyncClientRepositoryUtility.GetSyncInfoValue(m_connector, this.SyncInfoTableName, "ServerRevision");
    }

    protected sealed override void WriteServerRevision(string revision)
    {
      SqliteSyncClientRepositoryUtility.SetSyncInfoValue(m_connector, this.SyncInfoTableName, "ServerRevision", revision);
    }

    protected sealed override SyncMilestone? GetLastKnownPermissionMilestone()
    {
      return SyncMilestone.FromString(SqliteSyncClientRepositoryUtility.GetSyncInfoValue(m_connector, this.SyncInfoTableName, "LastKnownPermissionMilestone"));
    }

    protected sealed override void SetLastKnownPermissionMilestone(SyncMilestone? milestone)
    {
      // A null milestone is written as a null value under the same key.
      string milestoneString = (milestone == null) ? null : milestone.Value.ToString();
      SqliteSyncClientRepositoryUtility.SetSyncInfoValue(m_connector, this.SyncInfoTableName, "LastKnownPermissionMilestone", milestoneString);
    }

    protected sealed override SyncMilestone? GetLastKnownItemMilestone()
    {
      return SyncMilestone.FromString(SqliteSyncClientRepositoryUtility.GetSyncInfoValue(m_connector, this.SyncInfoTableName, "LastKnownItemMilestone"));
    }

    protected sealed override void SetLastKnownItemMilestone(SyncMilestone? milestone)
    {
      string milestoneString = (milestone == null) ? null : milestone.Value.ToString();
      SqliteSyncClientRepositoryUtility.SetSyncInfoValue(m_connector, this.SyncInfoTableName, "LastKnownItemMilestone", milestoneString);
    }

    protected sealed override System.Collections.ObjectModel.ReadOnlyCollection<string> GetItemIdsWithState(SyncClientItemState itemState)
    {
      var items = new System.Collections.Generic.List<string>();
      // Names from ItemSchema are formatted into the SQL and only the state is a parameter; with
      // id column Id, table Items and state column State this yields "select Id from Items where
      // State = @SyncState".
      string sql = StringUtility.FormatInvariant("select {0} from {1} where {2} = @SyncState", this.ItemSchema.IdColumnName, this.ItemSchema.TableName, this.ItemSchema.StateColumnName);
      using (var reader = m_connector.ExecuteReader(sql, "SyncState", (int) itemState))
      {
        while (reader.Read())
          items.Add(this.ConvertDatabaseIdToItemId(reader.GetValue<object>(0)));
      }
      return items.AsReadOnly();
    }

    protected sealed override SyncClientItemState? GetItemState(string itemId)
    {
      string sql = StringUtility.FormatInvariant("select {0} from {1} where {2} = @ItemId limit 1", this.ItemSchema.StateColumnName, this.ItemSchema.TableName, this.ItemSchema.IdColumnName);
      // Null means no matching row or a null state column; otherwise the integer is cast back to
      // the enum value it was stored from.
      int? value = m_connector.ExecuteScalar<int?>(sql, "ItemId", this.ConvertItemIdToDatabaseId(itemId));
      if (value == null)
        return null;
      return (SyncClientItemState) value.Value;
    }

    protected sealed override void SetItemState(string itemId, SyncClientItemState itemState)
    {
      var sql = StringUtility.FormatInvariant("update {0} set {1} = @SyncState where {2} = @ItemId", this.ItemSchema.TableName, this.ItemSchema.StateColumnName, this.ItemSchema.IdColumnName);
      object databaseId = this.ConvertItemIdToDatabaseId(itemId);
      int rowsAffected = m_connector.ExecuteNonQuery(sql, "ItemId", databaseId, "SyncState", (int) itemState);
      // Exactly one row must change: zero (item missing) or several (duplicate ids) throws, with
      // the SQL and values in the message.
      if (rowsAffected != 1)
        throw new InvalidOperationException(StringUtility.FormatInvariant("Unable to set item state ({0} rows affected). SQL={1}, ItemId={2}, SyncState={3}", rowsAffected, sql, databaseId, itemState));
    }

    protected sealed override long? GetItemRevisionNumber(string itemId)
    {
      string sql = StringUtility.FormatInvariant("select {0} from {1} where {2} = @ItemId limit 1", this.ItemSchema.RevisionNumberColumnName, this.ItemSchema.TableName, this.ItemSchema.IdColumnName);
      // Null when the row is missing or its revision column is null.
      return m_connector.ExecuteScalar<long?>(sql, "ItemId", this.ConvertItemIdToDatabaseId(itemId));
    }

    protected override void SetItemRevisionNumber(string itemId, long? revisionNumber)
    {
      var sql = StringUtility.FormatInvariant("update {0} set {1} = @SyncRevision where {2} = @ItemId", this.ItemSchema.TableName, this.ItemSchema.RevisionNumberColumnName, this.ItemSchema.IdColumnName);
      object databaseId = this.ConvertItemIdToDatabaseId(itemId);
      int rowsAffected = m_connector.ExecuteNonQuery(sql, "ItemId", databaseId, "SyncRevision", revisionNumber);
      if (rowsAffected != 1)
        throw new InvalidOperationException(StringUtility.FormatInvariant("Unable to set item revision number ({0} rows affected). SQL={1}, ItemId={2}, SyncRevision={3}", rowsAffected, sql, databaseId, revisionNumber));
    }

    protected override bool IsItemDeleted(string itemId)
    {
      object databaseId = this.ConvertItemIdToDatabaseId(itemId);

      // if the table has a designated IsDeleted column, read the value from it
      if (this.ItemSchema.IsDeletedColumnName != null)
      {
        var sql = StringUtility.FormatInvariant("select {0} from {1} where {2} = @ItemId limit 1", this.ItemSchema.IsDeletedColumnName, this.ItemSchema.TableName, this.ItemSchema.IdColumnName);
        bool? isDeleted = m_connector.ExecuteScalar<bool?>(sql, "ItemId", databaseId);
        // A missing row gives null, so it counts as deleted just like an explicit true.
        return isDeleted == true || isDeleted == null;
      }

      // otherwise, the item is deleted if its row does not exist
      var fallbackSql = StringUtility.FormatInvariant("select 1 from {0} where {1} = @ItemId limit 1", this.ItemSchema.TableName, this.ItemSchema.IdColumnName);
      long? exists = m_connector.ExecuteScalar<long?>(fallbackSql, "ItemId", databaseId);
       
      // The item counts as deleted unless the query returns 1, which only happens when a row with
      // that id exists.
      return exists != 1 || exists == null;
    }

    protected override void ResetAllItemsForNewServer()
    {
      // Every row whose state is not None becomes Modified and loses its revision number; rows in
      // state None are left as they are.
      var sql = StringUtility.FormatInvariant("update {0} set {1} = @SyncStateModified, {2} = null where {1} <> @SyncStateNone",
        this.ItemSchema.TableName, this.ItemSchema.StateColumnName, this.ItemSchema.RevisionNumberColumnName);
      this.Connector.ExecuteNonQuery(sql, "SyncStateModified", (int) SyncClientItemState.Modified, "SyncStateNone", (int) SyncClientItemState.None);
    }

    protected virtual string ConvertDatabaseIdToItemId(object databaseId)
    {
      // The default cast requires the id column to yield a string and throws for other types.
      return (string) databaseId;
    }

    /// <summary>
    /// An override should be the inverse of ConvertDatabaseIdToItemId, because ids read from the
    /// table are later passed back in as item ids.
    /// </summary>
    protected virtual object ConvertItemIdToDatabaseId(string itemId)
    {
      return itemId;
    }

    protected SqliteSyncClientRepository()
    {
    }

    protected abstract IConnector CreateConnector();

    /// <summary>
    /// Null until OpenConnection runs; every sync info and item method reads or writes through it.
    /// </summary>
    IConnector m_connector;
    IDisposable m_connection;
    IDisposable m_transaction;
    bool m_syncInfoVerified;
  }
}
