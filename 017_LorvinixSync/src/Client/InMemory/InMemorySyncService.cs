/*
 * Implements the sync service contract by calling the given SyncServer directly in the same
 * process. Connect copies the server's id, and each submit or fetch passes that id with ClientId
 * and UserId as one SyncClientIds value.
 */
using System.Collections.Generic;
using Lorvinix.Sync.Server;
using Sytato.Utility.Threading;

namespace Lorvinix.Sync.Client.InMemory
{
	public class InMemorySyncService : ISyncService
	{
		private readonly SyncServer m_server;
		private string m_serverId;

		public InMemorySyncService(SyncServer server)
		{
			m_server = server;
		}

		public string ClientId { get; set; }
		public string UserId { get; set; }
		public string ServerId { get { return m_serverId; } }

		public void Connect(IWorkState state)
		{
			m_serverId = m_server.ServerId;
		}

		public SyncSubmitResult<SyncItem> SubmitItems(IEnumerable<SyncItem> items, SyncSubmitItemsSettings settings, IWorkState state)
		{
			return m_server.SubmitItems(CreateSyncClientIds(), items, settings);
		}

		public SyncLatestItemsResult<SyncItem> GetLatestItems(SyncMilestones milestones, SyncLatestItemsSettings settings, IWorkState state)
		{
			settings = settings ?? new SyncLatestItemsSettings();
			return m_server.GetLatestItems(CreateSyncClientIds(), milestones, settings);
		}

		public void Disconnect(IWorkState state)
		{
			// After Disconnect, later calls send a null ServerId until Connect runs again.
			m_serverId = null;
		}

		private SyncClientIds CreateSyncClientIds()
		{
			return new SyncClientIds { ServerId = m_serverId, ClientId = ClientId, UserId = UserId };
		}
	}
}
