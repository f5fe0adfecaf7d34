/*
 * Same JSON shape as SyncSubmitResult, with the same short names and omission rules, except that
 * Errors holds SyncErrorHack values and there is no Cast.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Sytato.Utility.Json;
using Newtonsoft.Json;

namespace Lorvinix.Sync
{
	public class SyncSubmitResultHack<TSyncItem>
		where TSyncItem : SyncItem
	{
		public const int CurrentVersion = 0;

		/// <summary>
		/// A version of 0 is omitted on write, and a reply without v leaves Version at 0, which is
		/// CurrentVersion.
		/// </summary>
		[DefaultValue(CurrentVersion)] // make it optional
		[JsonProperty("v", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int Version { get; set; }

		[JsonProperty("rev", NullValueHandling = NullValueHandling.Ignore)]
		public long? NewRevisionNumber { get; set; }

		[JsonProperty("success", NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<string> SuccessfulItemIds { get; set; }

		[JsonProperty("conflicts", NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<SyncConflict<TSyncItem>> Conflicts { get; set; }

		[JsonProperty("errors", NullValueHandling = NullValueHandling.Ignore)]
		public IEnumerable<SyncErrorHack> Errors { get; set; }

		public override string ToString()
		{
			return JsonUtility.ToJson(this);
		}
	}
}
