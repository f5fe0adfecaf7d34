// Stand-in for the remote item revision services of the documents (013's notes, clippings and bibliography clients):
// items/get and items, revisions kept in memory by id and revision.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Services.Documents
{
	/// <summary>
	/// An item revision service: POST items stores revisions (each with "id" and "rev"), POST items/get returns the
	/// requested ones as {"items":[...]}; a missing one answers 404 unless "allowPartial" is set. The create status
	/// differs by service: the notes client expects 200, the clippings and item revision clients 204.
	/// </summary>
	public sealed class ItemRevisionService : Service
	{
		public ItemRevisionService(string prefix, HttpStatusCode createStatus)
		{
			m_prefix = prefix;
			m_createStatus = createStatus;
		}

		public override string Prefix => m_prefix;

		public override ServiceResult Handle(ServiceRequest r)
		{
			if (r.Is("POST", "items"))
			{
				JArray items = ReadItems(r);
				if (items == null || items.Any(x => GetKey(x) == null))
					return ServiceResult.Text(HttpStatusCode.BadRequest, "Each item needs an id and a rev.");
				foreach (JToken item in items)
					m_items[GetKey(item)] = item;
				return ServiceResult.Empty(m_createStatus);
			}
			if (r.Is("POST", "items/get"))
			{
				JArray requested = ReadItems(r) ?? new JArray();
				bool allowPartial = r.ReadJson<JObject>().Value<bool?>("allowPartial") ?? false;
				List<JToken> found = new List<JToken>();
				foreach (JToken id in requested)
				{
					string key = GetKey(id);
					if (key != null && m_items.TryGetValue(key, out JToken item))
						found.Add(item);
					else if (!allowPartial)
						return ServiceResult.NotFound();
				}
				return ServiceResult.Ok(new JObject { ["items"] = new JArray(found) });
			}
			return null;
		}

		private static JArray ReadItems(ServiceRequest r)
		{
			return r.ReadJson<JObject>()?["items"] as JArray;
		}

		// "id/rev" with both Guids normalized; null if either is missing
		private static string GetKey(JToken item)
		{
			if (!(item is JObject obj) || !Guid.TryParse((string) obj["id"], out Guid id) || !Guid.TryParse((string) obj["rev"], out Guid rev))
				return null;
			return id.ToString("N") + "/" + rev.ToString("N");
		}

		readonly string m_prefix;
		readonly HttpStatusCode m_createStatus;
		readonly Dictionary<string, JToken> m_items = new Dictionary<string, JToken>();
	}
}
