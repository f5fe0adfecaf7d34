/*
 * Defines a synced resource-priority entry: a rank plus either a single resource ID or a
 * collection name, with optional data type, language, reference and source resource ID. JSON omits
 * null members. The SyncItem overrides supply equivalence, cloning and validation. Static helpers
 * turn GUIDs into ID strings and back.
 */
using System;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourcePriorities
{
	public sealed class ResourcePrioritySyncItem : SyncItem
	{
		public static readonly string ServiceName = "ResourcePriorities";

		public ResourcePrioritySyncItem()
		{
		}

		[JsonProperty("rank", NullValueHandling = NullValueHandling.Ignore)]
		public long? Rank { get; set; }

		[JsonProperty("resourceId", NullValueHandling = NullValueHandling.Ignore)]
		public string ResourceId { get; set; }

		[JsonProperty("collection", NullValueHandling = NullValueHandling.Ignore)]
		public string Collection { get; set; }

		[JsonProperty("dataType", NullValueHandling = NullValueHandling.Ignore)]
		public string DataType { get; set; }

		[JsonProperty("language", NullValueHandling = NullValueHandling.Ignore)]
		public string Language { get; set; }

		[JsonProperty("reference", NullValueHandling = NullValueHandling.Ignore)]
		public string Reference { get; set; }

		[JsonProperty("sourceResourceId", NullValueHandling = NullValueHandling.Ignore)]
		public string SourceResourceId { get; set; }

		public ResourcePrioritySyncItem Clone()
		{
			return (ResourcePrioritySyncItem)CloneCore();
		}

		public static string ConvertGuidToId(Guid guid)
		{
			return guid.ToLowerNoDashString();
		}

		public static Guid ConvertIdToGuid(string id)
		{
			Guid guid;
			// After parsing, the text must equal its re-formatted GUID, so only the exact form
			// ConvertGuidToId produces is accepted and any other text that parses still throws.
			if (!GuidUtility.TryParse(id, out guid) || id != ConvertGuidToId(guid))
			{
				throw new SyncItemException("ID must be a GUID lower no-dash format.");
			}

			return guid;
		}

		protected override bool IsEquivalentToCore(SyncItem other)
		{
			var that = other as ResourcePrioritySyncItem;
			// Compares all seven properties with ==. Lifted nullable comparison treats two null
			// ranks as equal.
			return that != null

			       && that.Rank == Rank
			       && that.ResourceId == ResourceId
			       && that.Collection == Collection
			       && that.DataType == DataType
			       && that.Language == Language
			       && that.Reference == Reference
			       && that.SourceResourceId == SourceResourceId;
		}

		protected override SyncItem CloneCore()
		{
			return new ResourcePrioritySyncItem(this);
		}

		protected override void ValidateCore()
		{
			if (Rank == null)
			{
				throw new SyncItemException("Rank cannot be null.");
			}

			// && binds tighter than ||, so this throws when both are empty or both are set.
			// ResourceId "x" with a null Collection passes.
			if (ResourceId.IsNullOrEmpty() && Collection.IsNullOrEmpty() ||
			    !ResourceId.IsNullOrEmpty() && !Collection.IsNullOrEmpty())
			{
				throw new SyncItemException("Exactly one of ResourceId or Collection must be set.");
			}

			// Null was already rejected above, so this rejects ranks of zero or below, such as 0
			// or -5.
			if (Rank == null || Rank <= 0)
			{
				throw new SyncItemException("Rank must be greater than zero.");
			}
		}

		private ResourcePrioritySyncItem(ResourcePrioritySyncItem source)
			: base(source)
		{
			// All copied members are strings or a nullable long, so plain assignment gives an
			// independent clone.
			Rank = source.Rank;
			ResourceId = source.ResourceId;
			Collection = source.Collection;
			DataType = source.DataType;
			Language = source.Language;
			Reference = source.Reference;
			SourceResourceId = source.SourceResourceId;
		}
	}
}
