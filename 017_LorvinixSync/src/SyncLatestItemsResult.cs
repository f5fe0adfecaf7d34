using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Json;
using Newtonsoft.Json;

namespace Lorvinix.Sync {
	/// <summary>
	/// Represents the result of getting the latest sync items for a permission, which includes the permission's access control list (list of users),
	/// collection of position-tagged item ids (for which revisions are available), and the latest collection milestone. The most recent collection milestone
	/// can be forwarded the next time this result is requested to limit the results to items modified after. 
	/// </summary>
	/// <typeparam name="TSyncItem">The sync item type, e.g. Note, Bookmark, or String</typeparam>
	public class SyncLatestItemsResult<TSyncItem> where TSyncItem : SyncItem {
		/// <summary>
		/// Because Version defaults to 0 and zero values are left out of the JSON, a result at this
		/// version omits the "v" field.
		/// </summary>
		public const int CurrentVersion = 0;

		/// <summary>
		/// This should either be 0 or the value of CurrentVersion.
		/// </summary>
		[JsonProperty("v", DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(0)]
		public int Version { get; set; }

		/// <summary>
		/// If there's a problem with the sync calls (typically a 404 for the server), this might be null and the error code should be used instead.
		/// This may also be empty.
		/// </summary>
		[JsonProperty("permissions", NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<SyncPermission> Permissions { get; set; }

		/// <summary>
		/// There's not that many access control lists, so this might be null if the client was upto date, in which case the caller should use the previous access
		/// control list list as the up to date ones.
		/// </summary>
		[JsonProperty("permissionMilestone", NullValueHandling = NullValueHandling.Ignore)]
		public SyncMilestone? PermissionMilestone { get; set; }

		/// <summary>
		/// This may also be empty.
		/// </summary>
		[JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<TSyncItem> Items { get; set; }

		/// <summary>
		/// There could be any number of items, and for users with a lot of collections or access to a lot of collections
		/// (shared collections) it could be very large, so this may also be null if the client was upto date, in which case the caller should use the milestone
		/// as the most recent milestone for the next sync.
		/// </summary>
		[JsonProperty("itemMilestone", NullValueHandling = NullValueHandling.Ignore)]
		public SyncMilestone? ItemMilestone { get; set; }

		/// <summary>
		/// For example, you may want SyncLatestItemsResult<Bookmark> to be converted to SyncLatestItemsResult<SyncItem> so that you can treat an item from different
		/// collections polymorphically (like Notes and Strings) and you know that your code can handle the general SyncItem type.
		/// </summary>
		public SyncLatestItemsResult<T> Cast<T>() where T : SyncItem {
			// Version is not copied and stays 0, which the Version rule allows; permissions and
			// milestones are shared with this result.
			return new SyncLatestItemsResult<T>() {
				Permissions = this.Permissions, PermissionMilestone = this.PermissionMilestone,
				Items = this.Items.EmptyIfNull().Cast<T>().ToReadOnlyCollection().NullIfEmpty(),
				ItemMilestone = this.ItemMilestone
			};
		}

		/// <summary>
		/// Serializes with the same JSON property names and omissions used on the wire.
		/// </summary>
		public override string ToString() {
			return JsonUtility.ToJson(this);
		}
	}
}
