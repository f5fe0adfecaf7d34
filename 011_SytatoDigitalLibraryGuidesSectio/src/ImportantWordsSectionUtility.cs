using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Resources.PericopeSets;
using Sytato.DigitalLibrary.Utility;
using Sytato.Globalization;
using Sytato.Utility;
using Sytato.Utility.Linq;
using Sytato.Utility.Threading;
using Sytato.Utility.To;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>Utilities for the ImportantWords Resource Maker</summary>
    public static class ImportantWordsSectionUtility
    {
        /// <summary>Get a list of pericopes nearby a given reference</summary>
        /// <param name="reference">the reference to find nearby pericopes for.</param>
        /// <param name="languageName">the languageName to find pericopes for.</param>
        /// <param name="strPreferredResourceId">the id of the preferred resource</param>
        /// <param name="resourceLists">the ResourceLists object</param>
        public static IEnumerable<DataTypeReference> GetNearbyPericopes(DataTypeReference reference, LanguageName languageName, string strPreferredResourceId, ResourceLists resourceLists)
        {
            IEnumerable<DataTypeReference> seqEmpty = Enumerable.Empty<DataTypeReference>();
            BibleReference bibleReference = reference as BibleReference;
            BibleDataType bibleDataType = reference.DataType as BibleDataType;
            // Only Bible references with a Bible data type have pericopes; anything else yields an
            // empty sequence rather than an error.
            if (bibleReference == null || bibleDataType == null)
            {
                return seqEmpty;
            }
            // The query covers every verse from the first verse of the reference's first book to
            // the last verse of its last book, so neighbours can be found across the whole book
            // span.
            BibleReference fullRange = bibleDataType.CreateReferenceRange(bibleReference.FirstBook.FirstVerse, bibleReference.LastBook.LastVerse);
            PericopeSetsResource resource = resourceLists.OpenPericopeSets();
            if (resource == null)
            {
                return seqEmpty;
            }
            // Sets for this Bible data type are tried in order: the preferred resource's sets
            // first, then sets in the requested language; the first set that returns any pericopes
            // wins.
            IOrderedEnumerable<PericopeSet> orderedSets = resource.AllPericopeSets
                                                           .Where(set => set.DataType == bibleDataType)
                                                           .OrderByDescending(set => set.SourceResourceId == strPreferredResourceId)
                                                           .ThenByDescending(set => set.Language == languageName);
            ReadOnlyCollection<Pericope> sortedPericopes = null;
            foreach (var set in orderedSets)
            {
                sortedPericopes = resource.FindPericopes(EnumerableUtility.Enumerate(set), new PericopeQuery { Reference = fullRange });
                if (sortedPericopes.Count > 0)
                {
                    break;
                }
            }
            // Null means no set matched the data type at all; zero count means every set was tried
            // and none had pericopes in range.
            if (sortedPericopes == null || sortedPericopes.Count == 0)
            {
                return seqEmpty;
            }
            int nIndex;
            // A pericope that overlaps the reference compares as equal, so nIndex is the first
            // overlapping pericope and nCount is how many overlap; if none overlap, nCount is 0
            // and nIndex is the insertion point.
            var nCount = ListUtility.BinarySearchForKey(sortedPericopes, reference, (pericope, other) => pericope.Reference.CompareToRange(other).To(comparison => (comparison.Intersects ? 0 : comparison.StartToStart)), out nIndex);
            // Up to c_nPericopeContextCount pericopes are taken before and after, clipped at the
            // list ends. Example: 20 pericopes, nIndex 3, nCount 2 gives 3 before (0 to 2) and 5
            // after (5 to 9).
            var nStartMin = Math.Min(nIndex, c_nPericopeContextCount);
            var nEndMin = Math.Min(sortedPericopes.Count - nIndex - nCount, c_nPericopeContextCount);
            // The overlapping pericopes themselves are skipped; only the surrounding context is
            // returned, earlier ones first.
            return Enumerable
                .Range(nIndex - nStartMin, nStartMin)
                .Concat(Enumerable.Range(nIndex + nCount, nEndMin))
                .Select((nPericope) => sortedPericopes[nPericope].Reference);
        }

        /// <summary>Get a list of biblical texts near a reference</summary>
        /// <param name="reference">the reference to find nearby pericopes for.</param>
        /// <param name="language">the language to find bible text for.</param>
        /// <param name="resource">the bible resource containing the text.</param>
        /// <param name="resourceLists">the ResourceLists object</param>
        public static List<string> GetPassagesForReference(BibleReference reference, LanguageName language, Resource resource, ResourceLists resourceLists)
        {
            // The reference's own text comes first, followed by the nearby pericopes in the order
            // GetNearbyPericopes returns them.
            var seqBibleText = new DataTypeReference[] { reference }
                                    .Concat(GetNearbyPericopes(reference, language, resource.ResourceId, resourceLists))
                                    .Select(pericope => BibleUtility.GetBibleTextForReference(resource, pericope, AsyncWorkItem.Current));
            // Text is fetched lazily, so cancellation of the current work item stops the fetch
            // partway and the list holds only the passages read so far.
            return seqBibleText.UntilCanceled().ToList();
        }

        /// <summary>Gets a list of the important word lemmas in a reference's biblical context.</summary>
        /// <param name="reference">the reference to find important lemmas for</param>
        /// <param name="language">the language to find important lemmas in</param>
        /// <param name="resource">the bible resource to find important lemmas from</param>
        /// <param name="resourceLists">a collection of all known, open resources.</param>
        /// <param name="extractor">the RichTextContentExtractor object to use</param>
        /// <param name="nMaxWords">The maximum number of important words to return.</param>
        /// <param name="state">an IWorkState that can be used to cancel the work.</param>
        /// <returns>a list of the important words</returns>
        public static ReadOnlyCollection<WeightedLemma> GetImportantLemmas(BibleReference reference, LanguageName language, Resource resource, ResourceLists resourceLists, RichTextContentExtractor extractor, int nMaxWords, IWorkState state)
        {
            var culture = Culture.Create(language);
            // One list of text ranges per passage: the reference first, then each nearby pericope,
            // so the weighting below sees each passage as its own group.
            var seqListListRanges = new DataTypeReference[] { reference }
                                       .Concat(GetNearbyPericopes(reference, language, resource.ResourceId, resourceLists))
                                       .Select((dtr) => resource.CreateTextRangesFromReference(dtr).ToList()).ToList();
            RichTextContentExtractorSettings settings = new RichTextContentExtractorSettings
                                                            {
                                                                ExcludeAutomaticPeoplePlacesThings = true,
                                                                ExcludeReverseInterlinears = true,
                                                            };
            // Returns null, not an empty collection, when cancelled; callers must check for it.
            if (state.Canceled)
            {
                return null;
            }
            // Units are kept only if they are in a "bible" field, match the requested language and
            // have at least one part and word, so Words[0] below is always present.
            var seqListListUnits = seqListListRanges.Select((listRanges) =>
                        listRanges.Select(range => RichTextContentSource.FromTextRange(range))
                                    .SelectMany(source => extractor.ExtractUnits(source, AsyncWorkItem.Current, settings))
                                    .Where(unit => unit.Fields.Contains("bible") && unit.Language.Language == language.Language && unit.Parts.Count > 0 && unit.Words.Count > 0)
                                    .ToList()
                    ).ToList();

            // Each part with a primary lemma is paired with the unit's first word; parts without a
            // lemma are dropped.
            var seqListWordLemmas = seqListListUnits.Select(listUnits =>
                (from unit in listUnits
                from part in unit.Parts.Where(part => part.PrimaryLemma != null)
                select new WordLemma(part.PrimaryLemma, unit.Words[0])).ToList()
                ).ToList();
            // The grouping per passage is kept when passed on, so nMaxWords limits the combined
            // result.
            return WeightedWordUtility.GetImportantLemmas(seqListWordLemmas, culture, nMaxWords).ToList().AsReadOnly();
        }

        /// <summary>
        /// How many pericopes to take on each side of the reference, so at most ten context
        /// pericopes in all.
        /// </summary>
        private const int c_nPericopeContextCount = 5;
    }
}
