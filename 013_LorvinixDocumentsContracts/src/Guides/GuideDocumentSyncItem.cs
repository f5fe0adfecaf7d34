/*
 * Describes a guide document as a sync item that carries a template name, a key and an XML body,
 * and is identified by a GUID written in one canonical string form. ConvertGuidToId and
 * ConvertIdToGuid convert ids in both directions, and ValidateCore reuses ConvertIdToGuid to
 * reject a malformed id before it checks that all three properties are non-empty. MergeChanges
 * starts from the newer version and resolves the properties from the merge triple.
 */
using System;

using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Guides
{
	public sealed class GuideDocumentSyncItem : SyncItem
	{
		public GuideDocumentSyncItem()
		{
		}

		[JsonProperty("template", NullValueHandling = NullValueHandling.Ignore)]
		public string TemplateName { get; set; }

		[JsonProperty("key", NullValueHandling = NullValueHandling.Ignore)]
		public string Key { get; set; }

		[JsonProperty("xml", NullValueHandling = NullValueHandling.Ignore)]
		public string Xml { get; set; }

		/// <summary>
		/// The name of this package in the service.
		/// </summary>
		public const string ServiceName = "GuideDocuments";

		public GuideDocumentSyncItem Clone()
		{
			return (GuideDocumentSyncItem)CloneCore();
		}

		public static string ConvertGuidToId(Guid guid)
		{
			return guid.ToLowerNoDashString();
		}

		public static Guid ConvertIdToGuid(string id)
		{
			Guid guid;

			// The round trip rejects any string that parses but does not match exactly the string
			// ConvertGuidToId would produce for that GUID.
			if (!GuidUtility.TryParse(id, out guid) || id != ConvertGuidToId(guid))
			{
				throw new SyncItemException("ID must be a GUID in the default format.");
			}

			return guid;
		}

		protected override bool IsEquivalentToCore(SyncItem other)
		{
			var typedOther = other as GuideDocumentSyncItem;

			return typedOther != null &&
				typedOther.TemplateName == TemplateName &&
				typedOther.Xml == Xml &&
				typedOther.Key == Key;
		}

		protected override SyncItem CloneCore()
		{
			return new GuideDocumentSyncItem(this);
		}

		protected override void ValidateCore()
		{
			// Called only for its exception; the parsed GUID is discarded.
			ConvertIdToGuid(Id);
			if (TemplateName.IsNullOrEmpty())
			{
				throw new SyncItemException("Template name cannot be null or empty.");
			}

			if (Key.IsNullOrEmpty())
			{
				throw new SyncItemException("Key must not be null or empty");
			}

			if (Xml.IsNullOrEmpty())
			{
				throw new SyncItemException("Xml cannot be null.");
			}
		}

		private GuideDocumentSyncItem(GuideDocumentSyncItem item)
			: base(item)
		{
			TemplateName = item.TemplateName;
			Xml = item.Xml;
			Key = item.Key;
		}

		public static GuideDocumentSyncItem MergeChanges(MergeTriple<GuideDocumentSyncItem> mergeTriple)
		{
			var result = mergeTriple.Newer.Clone();

			// Xml and TemplateName are merged as one combined value, so both come from a single
			// merge result rather than from two independent ones.
			var mergeXmlAndTemplateName = mergeTriple.MergeProperty(syncItem => new { syncItem.Xml, syncItem.TemplateName });
			result.Xml = mergeXmlAndTemplateName.Xml;
			result.TemplateName = mergeXmlAndTemplateName.TemplateName;
			result.Key = mergeTriple.MergeProperty(x => x.Key);

			return result;
		}
	}
}
