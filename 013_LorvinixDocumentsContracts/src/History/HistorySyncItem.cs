/*
 * Defines the History sync item: a title, subtitle, bookmark and optional parent id layered on the
 * SyncItem base, whose overridable hooks for equivalence, cloning and validation it supplies. Its
 * static helpers convert between a GUID and its string id and reject any id that is not in the one
 * form ConvertGuidToId writes.
 */
using System;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.History
{
	public sealed class HistorySyncItem : SyncItem
	{
		public const string ServiceName = "History";
		public static readonly long DefaultRankGap = 1000000000L;
		public static readonly int MaxBookmarkSize = 1000;
		public static readonly int MaxTitleSize = 1000;
		public static readonly int MaxSubtitleSize = 1000;


		public HistorySyncItem()
		{
		}

		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }
		[JsonProperty("subtitle", NullValueHandling = NullValueHandling.Ignore)]
		public string Subtitle { get; set; }
		[JsonProperty("bookmark", NullValueHandling = NullValueHandling.Ignore)]
		public string Bookmark { get; set; }
		[JsonProperty("parentId", NullValueHandling = NullValueHandling.Ignore)]
		public string ParentId { get; set; }


		#region ID Conversions


		public static string ConvertGuidToId(Guid guid)
		{
			return guid.ToLowerNoDashString();
		}


		/// <summary>
		/// Throwing wrapper over TryConvertIdToGuid that reports a rejected id as
		/// SyncItemException.
		/// </summary>
		public static Guid ConvertIdToGuid(string id)
		{
			Guid? guid = TryConvertIdToGuid(id);

			if (!guid.HasValue)
				throw new SyncItemException("ID must be a GUID in the default format.");

			return guid.Value;
		}


		/// <summary>
		/// Parsing alone is not enough. The id must also equal the string ConvertGuidToId produces
		/// for the parsed GUID, so any other spelling the parser accepts returns null.
		/// </summary>
		public static Guid? TryConvertIdToGuid(string id)
		{
			if (!GuidUtility.TryParse(id, out Guid guid))
				return null;

			if (id != ConvertGuidToId(guid))
				return null;

			return guid;
		}


		#endregion


		/// <summary>
		/// Deep copy clone method.
		/// </summary>
		/// <returns>A deep copy of this sync item.</returns>
		public HistorySyncItem Clone()
		{
			return (HistorySyncItem)CloneCore();
		}

		/// <summary>
		/// Compares only this type's four strings; a null or non-History argument fails the as-cast
		/// and returns false.
		/// </summary>
		protected override bool IsEquivalentToCore(SyncItem other)
		{
			HistorySyncItem o = other as HistorySyncItem;

			return o != null && Title == o.Title && Subtitle == o.Subtitle && Bookmark == o.Bookmark && ParentId == o.ParentId;
		}

		protected override SyncItem CloneCore()
		{
			return new HistorySyncItem(this);
		}

		/// <summary>
		/// The null checks come before the length check so Bookmark.Length is never read on null. A
		/// bookmark of exactly MaxBookmarkSize characters passes; one more fails. ParentId is
		/// optional but must satisfy SyncUtility.IsLegalId when set.
		/// </summary>
		protected override void ValidateCore()
		{
			if (Title == null) throw new SyncItemException("History must have a title");
			if (Subtitle == null) throw new SyncItemException("History must have a subtitle");
			if (Bookmark == null) throw new SyncItemException("History must have a bookmark");

			if (Bookmark.Length > MaxBookmarkSize)
				throw new SyncItemException("Bookmark must be less than {0} characters".FormatInvariant(MaxBookmarkSize));

			if (ParentId != null && !SyncUtility.IsLegalId(ParentId))
				throw new SyncItemException("Invalid parent id");
		}


		/// <summary>
		/// Copy constructor behind CloneCore. base(source) copies the inherited state, and the
		/// string fields can share references because strings are immutable.
		/// </summary>
		private HistorySyncItem(HistorySyncItem source)
			: base(source)
		{
			Title = source.Title;
			Subtitle = source.Subtitle;
			Bookmark = source.Bookmark;
			ParentId = source.ParentId;
		}
	}

}
