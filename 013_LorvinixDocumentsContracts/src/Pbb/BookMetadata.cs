/*
 * Holds catalog metadata for a book as JSON-mapped properties, where null members are left out of
 * the output. Equivalence compares every property. Cloning copies each collection into a new list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Pbb
{
	public sealed class BookMetadata : IHasEquivalence<BookMetadata>
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="BookMetadata" /> class.
		/// </summary>
		public BookMetadata()
		{
		}

		/// <summary>
		///     Short forms of the title of the book.
		/// </summary>
		[JsonProperty("abbreviatedTitles", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<string> AbbreviatedTitles { get; set; }

		[JsonProperty("alternateTitles", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<string> AlternateTitles { get; set; }

		[JsonProperty("publisher", NullValueHandling = NullValueHandling.Ignore)]
		public string Publisher { get; set; }

		[JsonProperty("publicationDates", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<string> PublicationDates { get; set; }

		[JsonProperty("subjectHeadings", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<string> SubjectHeadings { get; set; }

		[JsonProperty("seriesTitle", NullValueHandling = NullValueHandling.Ignore)]
		public string SeriesTitle { get; set; }

		/// <summary>
		/// Returns false for a null argument. Otherwise it compares the four collections with
		/// AreEqual and the two strings with ordinal ==, stopping at the first mismatch.
		/// </summary>
		public bool IsEquivalentTo(BookMetadata other)
		{
			return other != null &&

			       AbbreviatedTitles.AreEqual(other.AbbreviatedTitles) &&
			       AlternateTitles.AreEqual(other.AlternateTitles) &&
			       Publisher == other.Publisher &&
			       PublicationDates.AreEqual(other.PublicationDates) &&
			       SubjectHeadings.AreEqual(other.SubjectHeadings) &&
			       SeriesTitle == other.SeriesTitle;
		}

		public BookMetadata Clone()
		{
			return new BookMetadata(this);
		}

		/// <summary>
		/// Each collection passes through IfNotNull into a new list wrapped read-only, so later
		/// changes to the source's lists don't reach the clone. The strings themselves are shared.
		/// </summary>
		private BookMetadata(BookMetadata source)
		{
			AbbreviatedTitles = source.AbbreviatedTitles.IfNotNull(x => x.ToList().AsReadOnly());
			AlternateTitles = source.AlternateTitles.IfNotNull(x => x.ToList().AsReadOnly());
			Publisher = source.Publisher;
			PublicationDates = source.PublicationDates.IfNotNull(x => x.ToList().AsReadOnly());
			SubjectHeadings = source.SubjectHeadings.IfNotNull(x => x.ToList().AsReadOnly());
			SeriesTitle = source.SeriesTitle;
		}
	}
}
