// Stand-in for the remote sync services: the JSON sync routes of 017's JsonSyncService, answered by 017's own
// SyncServer over an InMemorySyncServerRepository, one store per name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lorvinix.Sync;
using Lorvinix.Sync.Server;
using Lorvinix.Sync.Server.InMemory;
using Lorvinix.Sync.WebService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sytato.Utility.Json;

namespace Services.Sync
{
	/// <summary>
	/// The sync services under /sync/{store}/ (the base URI of a JsonSyncService): GET gives the server id, POST up
	/// submits items, POST down gets the latest items. Each store is its own in-memory server, made on first use; it
	/// keeps items of any type as JSON.
	/// </summary>
	public sealed class SyncService : Service
	{
		public override string Prefix => "sync";

		/// <summary>
		/// The server of the store (made if missing).
		/// </summary>
		public SyncServer GetServer(string store)
		{
			SyncServer server;
			if (!m_servers.TryGetValue(store, out server))
			{
				server = new SyncServer(new InMemorySyncServerRepository<StoredSyncItem>());
				m_servers.Add(store, server);
			}
			return server;
		}

		public override ServiceResult Handle(ServiceRequest r)
		{
			if (r.Is("GET", "{store}/") || r.Is("GET", "{store}"))
				return ServiceResult.Ok(new SyncServerInfoResponse { ServerId = GetServer(r.Args["store"]).ServerId });
			if (r.Is("POST", "{store}/up"))
			{
				SyncSubmitItemsRequest request = ReadRequest<SyncSubmitItemsRequest>(r);
				IEnumerable<SyncItem> items = request.Items ?? Enumerable.Empty<SyncItem>();
				try
				{
					SyncSubmitResult<SyncItem> result = GetServer(r.Args["store"]).SubmitItems(request.ClientIds ?? new SyncClientIds(), items, new SyncSubmitItemsSettings { CanPatch = request.CanPatch });
					return ServiceResult.Ok(result);
				}
				catch (ArgumentException ex)
				{
					throw new BadRequestException(ex.Message);
				}
			}
			if (r.Is("POST", "{store}/down"))
			{
				SyncGetLatestItemsRequest request = ReadRequest<SyncGetLatestItemsRequest>(r);
				var milestones = new SyncMilestones { PermissionMilestone = request.PermissionMilestone, ItemMilestone = request.ItemMilestone };
				var settings = new SyncLatestItemsSettings { CanPatch = request.CanPatch, RequestedItemIds = request.RequestedItemIds, UploadedItemIds = request.UploadedItemIds };
				return ServiceResult.Ok(GetServer(r.Args["store"]).GetLatestItems(request.ClientIds ?? new SyncClientIds(), milestones, settings));
			}
			return null;
		}

		private static T ReadRequest<T>(ServiceRequest r)
		{
			T request = r.ReadJson<T>(SyncJsonUtility.CreateInputSettings<StoredSyncItem>());
			if (request == null)
				throw new BadRequestException("The request has no body.");
			return request;
		}

		readonly Dictionary<string, SyncServer> m_servers = new Dictionary<string, SyncServer>(StringComparer.Ordinal);
	}

	/// <summary>
	/// An item of any type, kept as the JSON properties it came with besides id, del, rev and mod.
	/// </summary>
	public sealed class StoredSyncItem : SyncItem
	{
		public StoredSyncItem()
		{
		}

		private StoredSyncItem(StoredSyncItem item)
			: base(item)
		{
			Content = item.Content == null ? null : item.Content.ToDictionary(x => x.Key, x => x.Value.DeepClone());
		}

		/// <summary>
		/// The item's other JSON properties.
		/// </summary>
		[JsonExtensionData]
		public IDictionary<string, JToken> Content { get; set; }

		protected override bool IsEquivalentToCore(SyncItem other)
		{
			var item = other as StoredSyncItem;
			return item != null && JsonUtility.JTokenEqualityComparer.Equals(ToJObject(Content), ToJObject(item.Content));
		}

		protected override SyncItem CloneCore()
		{
			return new StoredSyncItem(this);
		}

		protected override void ValidateCore()
		{
		}

		private static JObject ToJObject(IDictionary<string, JToken> content)
		{
			var jObject = new JObject();
			foreach (KeyValuePair<string, JToken> property in content ?? new Dictionary<string, JToken>())
				jObject[property.Key] = property.Value;
			return jObject;
		}
	}
}
