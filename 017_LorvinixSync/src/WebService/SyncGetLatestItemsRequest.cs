/*
 * Body of a get-latest-items request. Null members are left out of the JSON, and canPatch is left
 * out when false. Milestones travel as strings through their converter, and the id lists go under
 * the names requests and uploads.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lorvinix.Sync.Server;
using Newtonsoft.Json;

namespace Lorvinix.Sync.WebService
{
	public class SyncGetLatestItemsRequest
	{
		[JsonProperty("clientIds", NullValueHandling = NullValueHandling.Ignore)]
		public SyncClientIds ClientIds { get; set; }

		[JsonProperty("permissionMilestone", NullValueHandling = NullValueHandling.Ignore)]
		public SyncMilestone? PermissionMilestone { get; set; }

		[JsonProperty("itemMilestone", NullValueHandling = NullValueHandling.Ignore)]
		public SyncMilestone? ItemMilestone { get; set; }

		/// <summary>
		/// A request without canPatch reads back as false.
		/// </summary>
		[JsonProperty("canPatch", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(false)] // make optional
		public bool CanPatch { get; set; }

		[JsonProperty("requests", NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<string> RequestedItemIds { get; set; }

		[JsonProperty("uploads", NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<string> UploadedItemIds { get; set; }
	}
}
