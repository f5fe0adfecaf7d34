/*
 * Defines the Pbb library-book sync item, whose id is "PBB:" followed by a GUID in the 32-digit
 * "N" format. The SyncItem base calls its overrides for equivalence, cloning and validation.
 * Validation checks only that the id has that form. Cloning builds new lists, a new cover image
 * array, a cloned Metadata and a new dictionary instead of reusing the source's objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Pbb
{
	/// <summary>
	/// Synchronizable data from a PBB user's library.
	/// </summary>
	public sealed class BookSyncItem : SyncItem
	{
		public const string ServiceName = "Pbb";
		/// <summary>
		/// Prefix of every valid Pbb id; it is matched ordinally, so the case must be exact.
		/// </summary>
		private const string c_pbbIdPrefix = "PBB:";

		public BookSyncItem()
		{
		}

		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }
		[JsonProperty("paths", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<string> Paths { get; set; }
		[JsonProperty("authors", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<string> Authors { get; set; }
		[JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
		public string Description { get; set; }
		[JsonProperty("language")]
		public LanguageName Language { get; set; }
		[JsonProperty("copyright", NullValueHandling = NullValueHandling.Ignore)]
		public string Copyright { get; set; }
		[JsonProperty("resourceType", NullValueHandling = NullValueHandling.Ignore)]
		public string ResourceType { get; set; }
		[JsonProperty("coverImage", NullValueHandling = NullValueHandling.Ignore)]
		public byte[] CoverImage { get; set; }
		[JsonProperty("coverImageId", NullValueHandling = NullValueHandling.Ignore)]
		public Guid? CoverImageId { get; set; }
		[JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
		[JsonProperty("compiledDate", NullValueHandling = NullValueHandling.Ignore)]
		public DateTimeOffset? CompiledDate { get; set; }
		[JsonProperty("metadata", NullValueHandling = NullValueHandling.Ignore)]
		public BookMetadata Metadata { get; set; }
		[JsonProperty("articleContexts", NullValueHandling = NullValueHandling.Ignore)]
		public Sytato.Utility.ReadOnlyDictionary<string, string> ArticleContexts { get; set; }

		/// <summary>
		/// Makes a deep copy of this <see cref="BookSyncItem" />.
		/// </summary>
		/// <returns>A deep copy of the item.</returns>
		public BookSyncItem Clone()
		{
			return (BookSyncItem)CloneCore();
		}

		public static Guid ConvertIdToGuid(string id)
		{
			Guid? guid = TryConvertIdToGuid(id);
			if (!guid.HasValue)
				throw new SyncItemException("ID must be in the format PBB:(guid). The GUID part should be all lowercase letters and numbers with no dashes.");

			return guid.Value;
		}

		/// <summary>
		/// Returns null unless every step passes: the id is non-null, starts with "PBB:"
		/// case-sensitively, its remainder parses as a GUID, and the whole id equals
		/// ConvertIdToString of that GUID. The last test rejects every spelling other than the
		/// lowercase, dash-free "N" form, e.g. a dashed GUID after the prefix, even when it parses.
		/// </summary>
		public static Guid? TryConvertIdToGuid(string id)
		{
			if (id == null
				|| !id.StartsWith(c_pbbIdPrefix, StringComparison.Ordinal)
				|| !GuidUtility.TryParse(id.Substring(c_pbbIdPrefix.Length), out Guid guid)
				|| id != ConvertIdToString(guid))
			{
				return null;
			}

			return guid;
		}

		public static string ConvertIdToString(Guid guid)
		{
			return c_pbbIdPrefix + guid.ToString("N");
		}

		/// <summary>
		/// ArrayUtility.AreEqual is used for CoverImage because == on arrays compares references.
		/// Metadata goes through Equivalence.AreEquivalent and the collections through AreEqual.
		/// </summary>
		protected override bool IsEquivalentToCore(SyncItem otherItem)
		{
			BookSyncItem other = otherItem as BookSyncItem;
			return other != null
				&& Title == other.Title
				&& Paths.AreEqual(other.Paths)
				&& Authors.AreEqual(other.Authors)
				&& Description == other.Description
				&& Language == other.Language
				&& Copyright == other.Copyright
				&& ResourceType == other.ResourceType
				&& ArrayUtility.AreEqual(CoverImage, other.CoverImage)
				&& CoverImageId == other.CoverImageId
				&& CompiledDate == other.CompiledDate
				&& Equivalence.AreEquivalent(Metadata, other.Metadata)
				&& ArticleContexts.AreEqual(other.ArticleContexts);
		}

		protected override SyncItem CloneCore()
		{
			return new BookSyncItem(this);
		}

		/// <summary>
		/// Validation only requires a well-formed id. ConvertIdToGuid throws SyncItemException
		/// otherwise, and its result is discarded.
		/// </summary>
		protected override void ValidateCore()
		{
			ConvertIdToGuid(Id);
		}

		/// <summary>
		/// Copy constructor behind CloneCore. Lists, the dictionary and the byte array are rebuilt
		/// rather than shared, and Metadata is copied through its own Clone.
		/// </summary>
		private BookSyncItem(BookSyncItem item)
			: base(item)
		{
			Title = item.Title;
			Paths = item.Paths.IfNotNull(x => x.ToList().AsReadOnly());
			Authors = item.Authors.IfNotNull(x => x.ToList().AsReadOnly());
			Description = item.Description;
			Language = item.Language;
			Copyright = item.Copyright;
			ResourceType = item.ResourceType;
			CoverImage = (byte[])item.CoverImage.IfNotNull(x => x.Clone());
			CoverImageId = item.CoverImageId;
			CompiledDate = item.CompiledDate;
			Metadata = item.Metadata.IfNotNull(x => x.Clone());
			ArticleContexts = item.ArticleContexts.IfNotNull(x => x.ToDictionary().AsReadOnly());
		}
	}
}
