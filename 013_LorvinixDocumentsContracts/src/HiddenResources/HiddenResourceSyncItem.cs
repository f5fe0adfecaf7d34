/*
 * Describes a sync record that marks one resource as hidden or shown, with a title, and fits into
 * the SyncItem base by overriding its clone, equivalence and validation hooks. The public Clone
 * goes through CloneCore, which calls the private copy constructor, so the base class copies its
 * own fields before Hidden and Title are copied.
 */
using System.ComponentModel;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.HiddenResources
{
	public sealed class HiddenResourceSyncItem : SyncItem
	{
		public static string ServiceName = "HiddenResources";

		public HiddenResourceSyncItem()
		{
		}

		[JsonProperty("hidden", DefaultValueHandling = DefaultValueHandling.Include)]
		[DefaultValue(false)]
		public bool Hidden { get; set; }

		[JsonProperty("title", DefaultValueHandling = DefaultValueHandling.Include)]
		[DefaultValue(false)]
		public string Title { get; set; }

		public new HiddenResourceSyncItem Clone()
		{
			return (HiddenResourceSyncItem)CloneCore();
		}

		/// <summary>
		/// Two items are equivalent only when the other item is also a HiddenResourceSyncItem with
		/// the same Hidden flag and the same Title, compared by string equality.
		/// </summary>
		protected override bool IsEquivalentToCore(SyncItem other)
		{
			var hiddenResourceSyncItem = other as HiddenResourceSyncItem;
			return hiddenResourceSyncItem != null &&
				hiddenResourceSyncItem.Hidden == Hidden &&
				hiddenResourceSyncItem.Title == Title;
		}

		protected override SyncItem CloneCore()
		{
			return new HiddenResourceSyncItem(this);
		}

		/// <summary>
		/// An unhidden item may have a null title, but a hidden one must carry one.
		/// </summary>
		protected override void ValidateCore()
		{
			if (!ResourceIdUtility.IsLegalId(Id))
				throw new SyncItemException("Hidden resource sync id must be a valid resource Id.");
			if (Hidden && Title == null)
				throw new SyncItemException("Title must be set if resource is hidden.");
		}

		private HiddenResourceSyncItem(HiddenResourceSyncItem source)
			: base(source)
		{
			Hidden = source.Hidden;
			Title = source.Title;
		}
	}
}
