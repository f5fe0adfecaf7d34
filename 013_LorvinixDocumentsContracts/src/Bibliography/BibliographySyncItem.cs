using System;
using System.Linq;

using Lorvinix.Documents.Contracts.ItemRevisions;
using Lorvinix.Sync;
using Lorvinix.Sync.Patch;
using Newtonsoft.Json;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;

namespace Lorvinix.Documents.Contracts.Bibliography
{
	public class BibliographySyncItem : JsonPatchableSyncItem<BibliographySyncItem>
	{
		/// <summary>
		/// Represents the longest title length allowed by the service.
		/// </summary>
		public static readonly int MaxTitleLength = 256;

		/// <summary>
		/// Represents the longest citation format length allowed by the service.
		/// </summary>
		public static readonly int MaxCitationFormatLength = 100;

		/// <summary>
		/// The name of this package in the service.
		/// </summary>
		public static readonly string ServiceName = "Bibliography";

		public BibliographySyncItem()
		{
		}

		/// <summary>
		/// The title of the bibliography.
		/// </summary>
		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }

		/// <summary>
		/// The citation format of the bibliography.
		/// </summary>
		[JsonProperty("citationFormat", NullValueHandling = NullValueHandling.Ignore)]
		public string CitationFormat { get; set; }

		/// <summary>
		/// The items included in the bibliography.
		/// </summary>
		[JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
		public System.Collections.ObjectModel.ReadOnlyCollection<ItemRevisionId> Items { get; set; }

		/// <summary>
		/// Unlike Items, the references collection is compared with default string equality.
		/// </summary>
		[JsonProperty("references", NullValueHandling = NullValueHandling.Ignore)]
		public System.Collections.ObjectModel.ReadOnlyCollection<string> References { get; set; }

		/// <summary>
		/// Converts a service bibliography identifier to a GUID.
		/// </summary>
		public static Guid ConvertIdToGuid(string itemId)
		{
			return GuidUtility.FromLowerNoDashString(itemId);
		}

		/// <summary>
		/// Converts a GUID to the string used by the service to identify a bibliography.
		/// </summary>
		public static string ConvertGuidToId(Guid itemGuid)
		{
			return itemGuid.ToLowerNoDashString();
		}

		public BibliographySyncItem Clone()
		{
			return (BibliographySyncItem)CloneCore();
		}

		protected override bool IsEquivalentToCore(SyncItem other)
		{
			var typedOther = other as BibliographySyncItem;

			return
				typedOther != null &&
				typedOther.Title == Title &&
				typedOther.CitationFormat == CitationFormat &&
				typedOther.Items.AreEqual(Items, ItemRevisionId.EquivalenceComparer) &&
				typedOther.References.AreEqual(References);
		}

		protected override SyncItem CloneCore()
		{
			return new BibliographySyncItem(this);
		}

		protected override void ValidateCore()
		{
			// If the content is just a patch, skip all the validation.
			if (IsPatch())
			{
				return;
			}

			// Validate the title is set and a legal value.
			if (Title.IsNullOrWhiteSpace())
			{
				throw new SyncItemException("title must not be null or only whitespace.");
			}
			// The limit counts UTF-16 characters, not bytes; a 257-character title fails.
			if (Title.Length > MaxTitleLength)
			{
				throw new SyncItemException(Sytato.Utility.StringUtility.FormatInvariant("title cannot exceed {0} characters in length.", MaxTitleLength));
			}

			// Validate the citation format length; the format itself is not checked.
			if (CitationFormat != null && CitationFormat.Length > MaxCitationFormatLength)
			{
				throw new SyncItemException(StringUtility.FormatInvariant("citationFormat cannot exceed {0} characters in length.", MaxCitationFormatLength));
			}
		}

		private BibliographySyncItem(BibliographySyncItem source) :
			base(source)
		{
			Title = source.Title;
			CitationFormat = source.CitationFormat;
			// Item revision IDs are cloned individually; nulls are kept as null.
			Items = source.Items.IfNotNull(x => x.Select(y => y.Clone()).ToReadOnlyCollection());
			References = source.References.IfNotNull(x => x.ToReadOnlyCollection());
		}
	}
}
