// Stand-in for the remote sync services: the JSON sync routes of 017's JsonSyncService, answered by 017's own
// SyncServer over an InMemorySyncServerRepository, one store per item type.
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvinix.Preferences;
using Lorvinix.Sync;
using Lorvinix.Sync.Server;
using Lorvinix.Sync.Server.InMemory;
using Lorvinix.Sync.WebService;
using Sytato.Utility.Json;

namespace Services.Sync
{
	/// <summary>
	/// The sync services under /sync/{store}/ (the base URI of a JsonSyncService): GET gives the server id, POST up
	/// submits items, POST down gets the latest items. Each store is an in-memory server for one item type; the store
	/// "preferences" holds 015's preferences.
	/// </summary>
	public sealed class SyncService : Service
	{
		public SyncService()
		{
			AddStore<PreferencesSyncItem>("preferences");
		}

		public override string Prefix => "sync";

		/// <summary>
		/// Adds a store for items of type T and returns its server.
		/// </summary>
		public SyncServer AddStore<T>(string store) where T : SyncItem, new()
		{
			var server = new SyncServer(new InMemorySyncServerRepository<T>());
			m_stores[store] = new Store { Server = server, InputSettings = SyncJsonUtility.CreateInputSettings<T>() };
			return server;
		}

		/// <summary>
		/// The server of the store.
		/// </summary>
		public SyncServer GetServer(string store)
		{
			return m_stores[store].Server;
		}

		public override ServiceResult Handle(ServiceRequest r)
		{
			Store store;
			if (!(r.Is("GET", "{store}/") || r.Is("GET", "{store}") || r.Is("POST", "{store}/up") || r.Is("POST", "{store}/down")) || !m_stores.TryGetValue(r.Args["store"], out store))
				return null;

			if (r.Method == "GET")
				return ServiceResult.Ok(new SyncServerInfoResponse { ServerId = store.Server.ServerId });

			if (r.Path.EndsWith("/up", StringComparison.Ordinal))
			{
				SyncSubmitItemsRequest request = ReadRequest<SyncSubmitItemsRequest>(r, store);
				try
				{
					return ServiceResult.Ok(store.Server.SubmitItems(request.ClientIds ?? new SyncClientIds(), request.Items ?? Enumerable.Empty<SyncItem>(), new SyncSubmitItemsSettings { CanPatch = request.CanPatch }));
				}
				catch (ArgumentException ex)
				{
					throw new BadRequestException(ex.Message);
				}
			}

			SyncGetLatestItemsRequest down = ReadRequest<SyncGetLatestItemsRequest>(r, store);
			var milestones = new SyncMilestones { PermissionMilestone = down.PermissionMilestone, ItemMilestone = down.ItemMilestone };
			var settings = new SyncLatestItemsSettings { CanPatch = down.CanPatch, RequestedItemIds = down.RequestedItemIds, UploadedItemIds = down.UploadedItemIds };
			return ServiceResult.Ok(store.Server.GetLatestItems(down.ClientIds ?? new SyncClientIds(), milestones, settings));
		}

		private static T ReadRequest<T>(ServiceRequest r, Store store)
		{
			T request = r.ReadJson<T>(store.InputSettings);
			if (request == null)
				throw new BadRequestException("The request has no body.");
			return request;
		}

		sealed class Store
		{
			public SyncServer Server { get; set; }
			public JsonInputSettings InputSettings { get; set; }
		}

		readonly Dictionary<string, Store> m_stores = new Dictionary<string, Store>(StringComparer.Ordinal);
	}
}
