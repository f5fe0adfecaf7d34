/*
 * Sync contract for a saved layout: a title, creation date and XML body, serialized as JSON and
 * identified by a Guid-derived string id. Validation, cloning and equivalence plug into the
 * SyncItem base through the Core overrides, and each covers these three fields. MergeChanges
 * starts from a clone of the newer item, merges the title alone, and merges the date and XML as a
 * pair.
 */
using System;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Layouts
{
	public sealed class LayoutsSyncItem : SyncItem
	{
		public LayoutsSyncItem()
		{
		}

		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }

		[JsonProperty ("created", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter (typeof (IsoDateTimeOffsetJsonConverter))]
		public DateTimeOffset? CreatedDate { get; set; }

		[JsonProperty("thumbnail", NullValueHandling = NullValueHandling.Ignore)]
		public byte [] Thumbnail
		{
			get
			{
				return (new byte [0]);
			}
			set
			{
			}
		}

		[JsonProperty ("xml", NullValueHandling = NullValueHandling.Ignore)]
		public string Xml { get; set; }

		public const string ServiceName = "Layouts";

		public LayoutsSyncItem Clone()
		{
			return (LayoutsSyncItem) CloneCore();
		}

		public static string ConvertGuidToId(Guid guid)
		{
			return guid.ToLowerNoDashString();
		}

		public static Guid ConvertIdToGuid(string id)
		{
			Guid result;
			// Accepts an id only if it parses and equals exactly what ConvertGuidToId builds from
			// the parsed Guid, so each Guid has a single accepted spelling; any other spelling
			// that still parses is rejected.
			if (!GuidUtility.TryParse(id, out result) || id != ConvertGuidToId(result))
			{
				throw new SyncItemException("ID must be a GUID in the default format.");
			}
			return result;
		}

		protected override bool IsEquivalentToCore(SyncItem other)
		{
			var layoutItem = other as LayoutsSyncItem;

			return null != layoutItem //checks if "other" is null as well...
				&& layoutItem.Title == Title
				&& layoutItem.Xml == Xml
				&& layoutItem.CreatedDate == CreatedDate;
		}

		protected override SyncItem CloneCore()
		{
			return new LayoutsSyncItem(this);
		}

		protected override void ValidateCore()
		{
			// Called only for its throw: a malformed Id stops validation before the field checks
			// run.
			ConvertIdToGuid(Id);

			if (Title.IsNullOrEmpty())
			{
				throw new SyncItemException("Title cannot be null or empty.");
			}

			if (!CreatedDate.HasValue)
			{
				throw new SyncItemException("Created date must not be null.");
			}

			if (Xml == null)
			{
				throw new SyncItemException("Xml cannot be null.");
			}
		}

		private LayoutsSyncItem(LayoutsSyncItem item)
			: base (item)
		{
			Title = item.Title;
			Xml = item.Xml;
			CreatedDate = item.CreatedDate;
		}

		public static LayoutsSyncItem MergeChanges(MergeTriple<LayoutsSyncItem> mergeTriple)
		{
			var mergedItem = mergeTriple.Newer.Clone();
			mergedItem.Title = mergeTriple.MergeProperty(x => x.Title);
			// Created date and XML are merged as one anonymous value, so both come from the same
			// side and a date is never paired with the other side's XML.
			var created_xml = mergeTriple.MergeProperty(x => new { created = x.CreatedDate, xml = x.Xml });
			mergedItem.CreatedDate = created_xml.created;
			mergedItem.Xml = created_xml.xml;
			return mergedItem;
		}
	}
}
