using System;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ReadingPlans
{
	/// <summary>
	/// A single reference or location in a resource that is to be displayed for a day
	/// of a reading plan.
	/// </summary>
	/// <remarks>
	/// Unlike most sync items, this data type is intended to be a sub-item of another
	/// sync item. Even though it never has an ID or revision.
	/// </remarks>
	public sealed class ReadingPlanSessionReading : IHasEquivalence<ReadingPlanSessionReading>, IEquatable<ReadingPlanSessionReading>
	{
		public ReadingPlanSessionReading()
		{
		}

		/// <summary>
		/// A single self-contained reference to Scripture.
		/// </summary>
		/// <example>John 3:16</example>
		[JsonProperty("reference", NullValueHandling = NullValueHandling.Ignore)]
		public string Reference
		{
			get;
			set;
		}

		/// <summary>
		/// A start of a section in an SE resource that can be located via its place in its
		/// contents tree.
		/// </summary>
		[JsonProperty("contentsEntry", NullValueHandling = NullValueHandling.Ignore)]
		public string ContentsEntry
		{
			get;
			set;
		}
		/// <summary>
		/// The end of a section started in <see cref="ContentsEntry"/>.
		/// </summary>
		/// <remarks>
		/// This is optional. If it is not specified, just a single reading should be displayed.
		/// </remarks>
		[JsonProperty("contentsEntryEnd", NullValueHandling = NullValueHandling.Ignore)]
		public string ContentsEntryEnd
		{
			get;
			set;
		}

		/// <summary>
		/// A specific article to display.
		/// </summary>
		/// <remarks>
		/// The document must be an article-based resource. Right now, this should be only
		/// a Bible or a prayer book.
		/// </remarks>
		[JsonProperty("displayArticle", NullValueHandling = NullValueHandling.Ignore)]
		public string DisplayArticle
		{
			get;
			set;
		}
		/// <summary>
		/// The end of a range of articles.
		/// </summary>
		/// <remarks>
		/// Setting this must be valid with only setting <see cref="DisplayArticle"/>.
		/// </remarks>
		[JsonProperty("displayArticleEnd", NullValueHandling = NullValueHandling.Ignore)]
		public string DisplayArticleEnd
		{
			get;
			set;
		}

		/// <summary>
		/// Deep copy clone method.
		/// </summary>
		/// <returns>A deep copy of this sync item.</returns>
		public ReadingPlanSessionReading Clone()
		{
			return new ReadingPlanSessionReading(this);
		}
	
		/// <summary>
		/// Compares every reading field with ordinal string equality; null matches only null.
		/// </summary>
		public bool IsEquivalentTo(ReadingPlanSessionReading other)
		{
			return other != null
				&& other.Reference == Reference
				&& other.ContentsEntry == ContentsEntry
				&& other.ContentsEntryEnd == ContentsEntryEnd
				&& other.DisplayArticle == DisplayArticle
				&& other.DisplayArticleEnd == DisplayArticleEnd;
		}

		/// <summary>
		/// Equals reuses equivalence but GetHashCode is not overridden here, so hashed collections
		/// fall back to reference hashing.
		/// </summary>
		public bool Equals(ReadingPlanSessionReading other)
		{
			return IsEquivalentTo(other);
		}

		/// <summary>
		/// Exactly one reading kind may be set: a reference alone, a contents entry with optional
		/// end, or a display article with optional end; ends need their start and an all-null
		/// reading is rejected.
		/// </summary>
		public void Validate()
		{
			if (Reference != null)
			{
				if (ContentsEntry != null || ContentsEntryEnd != null || DisplayArticle != null || DisplayArticleEnd != null)
					throw new SyncItemException("Ambiguous reading plan session reading: Reference reading contains extraneous information.");
			}

			if (ContentsEntry != null)
			{
				if (Reference != null || DisplayArticle != null || DisplayArticleEnd != null)
					throw new SyncItemException("Ambiguous reading plan session reading: Contents entry reading contains extraneous information.");
			}

			if (ContentsEntryEnd != null && ContentsEntry == null)
				throw new SyncItemException("Cannot have Contents entry end without beginning.");

			if (DisplayArticle != null)
			{
				if (Reference != null || ContentsEntry != null || ContentsEntryEnd != null)
					throw new SyncItemException("Ambiguous reading plan session reading: Display article reading contains extraneous information.");
			}

			if (DisplayArticleEnd != null && DisplayArticle == null)
				throw new SyncItemException("Cannot have Display article end without beginning.");

			if (Reference == null && ContentsEntry == null && ContentsEntryEnd == null && DisplayArticle == null && DisplayArticleEnd == null)
				throw new SyncItemException("Reading plan session reading has no reading information.");
		}

		/// <summary>
		/// Every field is a string, so copying references gives an independent copy.
		/// </summary>
		private ReadingPlanSessionReading(ReadingPlanSessionReading source)
		{
			Reference = source.Reference;
			ContentsEntry = source.ContentsEntry;
			ContentsEntryEnd = source.ContentsEntryEnd;
			DisplayArticle = source.DisplayArticle;
			DisplayArticleEnd = source.DisplayArticleEnd;
		}
	}
}
