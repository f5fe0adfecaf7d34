using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DigitalLibrary.Resources.LemmaList;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Utility;
using Sytato.Globalization;
using Sytato.Utility;
using Sytato.Utility.ViewModels;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>
    /// Utility functions for handling translation guide data.
    /// </summary>
    internal sealed class TranslationSectionUtility
    {
        private const int c_nNumLabels = 11;
        private const string c_strEllipsis = "…";

        /// <summary>
        /// Retrieves joined reverse interlinear data for a word by calling 
        /// <see cref="ReverseInterlinearResource.GetJoinedLemmasForTranslation"/>. 
        /// The resulting data is then modified to remove duplicate lemmas, to trim
        /// leading and trailing stop words from the lemmas, and to remove cases where
        /// hyphens connect phrasal lemma entry mappings improperly. For 
        /// example, the English phrase <b>to him he so that</b> maps to <b>αυτός</b>,
        /// but without removing the trailing "so" the joining hyphen between <b>he</b>
        /// and <b>so</b> improperly glosses the word with a hyphen between the two 
        /// prepositions.
        /// </summary>
        /// <param name="resource"><see cref="ReverseInterlinearResource"/> instance used to 
        ///     query for joined reverse interlinear data.</param>
        /// <param name="libraryCatalog"><see cref="LibraryCatalog"/> instance used to look up
        ///     stop lists.</param>
        /// <param name="strWord">Translation word to look up.</param>
        /// <param name="state"><see cref="IWorkState"/> implementation that is polled to detect 
        /// cancellation.</param>
        /// <returns>A read-only collection of unique <see cref="ReverseInterlinearJoinedLemmaResult"/> 
        /// objects.</returns>
        /// <exception cref="OperationCanceledException">Thrown if the operation canceled.</exception>
        public static ReadOnlyCollection<ReverseInterlinearJoinedLemmaResult> GetJoinedLemmasForTranslation(
            ReverseInterlinearResource resource,
            LibraryCatalog libraryCatalog,
            string strWord,
            IWorkState state)
        {
            var collData = resource.GetJoinedLemmasForTranslation(state, strWord);

            var listCombinedResults = new List<CombinedLemmaResult>();

            foreach (var joinedLemma in collData)
            {
                var lemmaFirst = joinedLemma.Lemmas.FirstOrDefault();
                // The culture comes from the untrimmed first lemma and is reused below for the
                // repetition comparison, even after trimming has changed which lemma is first.
                Culture cultureLemma = (lemmaFirst != null) 
                    ? Culture.Create(lemmaFirst.Language) : Culture.Invariant;
                // Lemmas with no entries get an empty stop list, so nothing is trimmed.
                var collStopWords = (lemmaFirst != null) 
                    ? StopListUtility.GetStopList(lemmaFirst.Language) : ListUtility.AsReadOnly(new string[] { });

                // Remove references to the leading and tailing stop words, for example in the phrase 
                // "he so that" with repsect to αυτός, which should end up just being αυτός.
                var listInformativeLemmas = joinedLemma.Lemmas
                    .SkipWhile(lemma => collStopWords.Contains(lemma.Text, 
                        Culture.Create(lemma.Language).StringComparerIgnoreCase))
                    .TrimEndWhere(lemma => collStopWords.Contains(lemma.Text))
                    .ToList();

                // A phrase made entirely of stop words would otherwise vanish. Keeping the full
                // list means every joined result still contributes its references somewhere.
                if (listInformativeLemmas.Count == 0)
                {
                    // The entire equivalent was nothing but stop words, so
                    // revert back to the original lemma list.
                    listInformativeLemmas = joinedLemma.Lemmas.ToList();
                }

                // From here on, lemmaFirst refers to the trimmed list, not the original.
                lemmaFirst = listInformativeLemmas.FirstOrDefault();

                // Special case for repetitions (such as hebrew dual, where it is often 
                // glossed as two of whatever things are being duplicated, or the 
                // case where russian uses 'and' to separate repeated adjective phrases).
                if (listInformativeLemmas.Count > 1 &&
                    listInformativeLemmas.All(l => cultureLemma.StringComparer.Equals(l.Text, lemmaFirst.Text)))
                {
                    // Try to combine with an existing result that has exactly the same
                    // set of lemmas.
                    var results = listCombinedResults;
                    CombinedLemmaResult candidate = results.FirstOrDefault(
                        res => res.Lemmas.All(l => 
                              cultureLemma.StringComparer.Equals(l.Text, lemmaFirst.Text))
                    );
                    if (candidate != null)
                    {
                        candidate.AddReferences(joinedLemma.References);
                        continue;
                    }
                }

                // Try to combine with a matching join
                var combinedResult = listCombinedResults.Find(r => 
                    r.Lemmas.SequenceEqual(listInformativeLemmas));
                if (combinedResult != null)
                {
                    combinedResult.AddReferences(joinedLemma.References);
                    continue;
                }

                // Add to combined list
                listCombinedResults.Add(new CombinedLemmaResult(listInformativeLemmas, joinedLemma.References));
            }

            // Results come out in the order each distinct join was first seen. Merging only adds
            // references to an earlier entry and never moves it.
            return listCombinedResults
                .Select(r => new ReverseInterlinearJoinedLemmaResult(r.Lemmas, r.References))
                .ToList()
                .AsReadOnly();
        }

        /// <summary>
        /// Retrieves joined reverse interlinear data for a lemma by calling 
        /// <see cref="ReverseInterlinearResource.GetJoinedTranslationsForLemma"/>. It 
        /// is then normalized to collapse together words that have the same stemmed representation.
        /// </summary>
        /// <param name="resource"><see cref="ReverseInterlinearResource"/> instance used to 
        ///     query for joined reverse interlinear data.</param>
        /// <param name="lemma"><see cref="LemmaReference"/> to look up.</param>
        /// <param name="state"><see cref="IWorkState"/> implementation that is polled to detect 
        /// cancellation.</param>
        /// <returns>A read-only collection of unique <see cref="CombinedTranslationResult"/> 
        /// objects. The results will be in an arbitrary order.</returns>
        /// <exception cref="OperationCanceledException">Thrown if the operation canceled.</exception>
        public static ReadOnlyCollection<CombinedTranslationResult> GetJoinedTranslationsForLemma(
                ReverseInterlinearResource resource,
                LemmaReference lemma,
                IWorkState state)
        {
            var languageName = resource.TranslationLanguage;
            var infoTranslationLanguage = new LanguageInfo(languageName);
            var collData = resource.GetJoinedTranslationsForLemma(state, lemma);
            var listCombinedResults = new List<CombinedTranslationResult>();

            foreach (var joinedTranslation in collData)
            {
                var list = joinedTranslation.TranslationWords;
                // A null word passes through unstemmed. When the language cannot stem, the raw
                // words are compared as they are.
                var listStemmed = list.Select(str => (infoTranslationLanguage.CanStem && (str != null)) ? 
                    infoTranslationLanguage.Stem(str) : str)
                    .ToList();

                // Try to combine with a matching join
                var combinedResult = listCombinedResults.Find(r =>
                        r.StemmedWords.SequenceEqual(listStemmed));
                if (combinedResult != null)
                {
                    combinedResult.AddReferences(joinedTranslation.Occurrences);
                    // The unstemmed surface forms are kept as an extra word set, so the combined
                    // result still knows every spelling that was merged.
                    combinedResult.AddWordSet(joinedTranslation.TranslationWords);
                    continue;
                }

                // Add to combined list
                listCombinedResults.Add(
                    new CombinedTranslationResult(
                        joinedTranslation.TranslationWords, 
                        listStemmed,
                        joinedTranslation.Occurrences));
            }

            // The order is first-seen order from the resource, which callers treat as arbitrary.
            return listCombinedResults.AsReadOnly();
        }

        /// <summary>
        /// Converts reverse interlinear data for a set of references into an infographic
        /// data set by calling <see cref="ReverseInterlinearResource.GetTranslationWordCount"/>
        /// and <see cref="ReverseInterlinearResource.GetReferenceSupersets"/> and calculating
        /// matches between them.
        /// </summary>
        /// <param name="resource"><see cref="ReverseInterlinearResource"/> instance used to 
        ///     query for reverse interlinear data.</param>
        /// <param name="seqReferences">Set of references to compute density metrics for.</param>
        /// <param name="state"><see cref="IWorkState"/> implementation that is polled to detect 
        /// cancellation.</param>
        /// <returns>A read-only collection of <see cref="DensityData"/> objects.</returns>
        /// <remarks>
        /// The returned collection will contain one element for every biblical book in the 
        /// resource.</remarks>
        /// <exception cref="OperationCanceledException">Thrown if the operation canceled.</exception>
        public static ReadOnlyCollection<DensityData> GetDensityData(ReverseInterlinearResource resource,
                                                                     IEnumerable<DataTypeReference> seqReferences,
                                                                     IWorkState state)
        {
            // Only the resource is checked here. A null seqReferences fails later, inside Count.
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            var listResults = new List<DensityData>();

            // Cancellation is checked between supersets and again between books, so a canceled
            // request stops part-way with no partial result returned.
            foreach (BibleReference refEachSuperset in resource.GetReferenceSupersets().UntilCanceled(state))
            {
                foreach (BibleReference refBook in refEachSuperset.EnumerateBooks(refEachSuperset)
                                                                  .UntilCanceled(state))
                {
                    // This counts references that touch the book, not individual words. A
                    // reference spanning two books is counted in both.
                    int nWordCount = seqReferences.Count(r => r.Intersects(refBook));
                    int nTranslationWordCount = resource.GetTranslationWordCount(refBook);
                    // The label pairs the short book name with that count, for example "Gen (12)".
                    string strLabel = string.Format("{0} ({1})",
                                           refBook.RenderCurrentCulture(DataTypeRenderStyle.Short), nWordCount);
                    // The total translation word count travels alongside the match count, so the
                    // chart can show density relative to the book's size.
                    listResults.Add(new DensityData(
                        strLabel, nWordCount, nTranslationWordCount, GetColorIndex(refBook)));
                }
            }

            return listResults.AsReadOnly();
        }

        /// <summary>
        /// Retrieves ring graph data for a reverse interlinear search (to find a weight-driven
        /// set of ring labels) by sorting the reference count descending.
        /// </summary>
        /// <param name="resourceManager"><see cref="ResourceManager"/> used to sample
        ///     lexical information for labels.</param>
        /// <param name="resourceLists"><see cref="ResourceLists"/> that has the set of
        ///     lemma lists for the active translation resource.</param>
        /// <param name="seqCombinedResults">Set of <see cref="ReverseInterlinearJoinedLemmaResult"/>
        /// objects for a particular reverse interlinear translation.</param>
        /// <param name="state"><see cref="IWorkState"/> implementation that is polled to detect 
        /// cancellation.</param>
        /// <returns>A read-only collection of <see cref="RingGraphDataPoint"/> objects.</returns>
        /// <remarks>The results will be sorted descending by occurrence count.</remarks>
        /// <exception cref="OperationCanceledException">Thrown if the operation canceled.</exception>
        public static ReadOnlyCollection<RingGraphDataPoint> GetDataPointsForTranslation(ResourceManager resourceManager,
                                    ResourceLists resourceLists,
                                    IEnumerable<ReverseInterlinearJoinedLemmaResult> seqCombinedResults,
                                    IWorkState state)
        {
            var listResults = new List<RingGraphDataPoint>();
            // Lemma lists that cannot be opened are dropped rather than failing the whole request.
            // Lookups then use only the lists that opened.
            var collResources = resourceLists.GetLemmaLists(ResourceFieldSet.ResourceId)
                    .Select(info => resourceManager.OpenResource<LemmaListResource>(info))
                    .WhereNotNull()
                    .ToList()
                    .AsReadOnly();

            // The order set here decides everything downstream: which roots get the lower color
            // indices and which points receive visible labels. Results with equal reference counts
            // keep their input order because OrderByDescending is stable.
            var listResultsSorted = seqCombinedResults.OrderByDescending(r => r.References.Count).ToList();

            var dictRootToRootCount = new Dictionary<string, int>();

            // Precache lemma glosses
            var dictResultToCachedGlosses = new Dictionary<ReverseInterlinearJoinedLemmaResult, List<Lemma>>();
            // This first pass counts every root over the whole result set before any colors are
            // handed out. That lets the choice of dominant root reflect global frequency rather
            // than only the results seen so far. A root counts once per lemma that lists it.
            foreach (var joinedLemmas in listResultsSorted)
            {
                // Lemmas with no data in any open list are dropped here, so the list can be
                // shorter than Lemmas, or empty.
                var listLemmasPart = joinedLemmas.Lemmas.Select(
                    l => l.GetLemmaData(collResources, state)).WhereNotNull().ToList();

                dictResultToCachedGlosses[joinedLemmas] = listLemmasPart;

                // Keep track of rarity lists for coloring
                foreach (var strRoot in listLemmasPart.SelectMany(l => l.Roots))
                {
                    // A missing root starts at zero, so the first sighting stores 1.
                    int nOccurrenceCount = dictRootToRootCount.GetOrAddValue(strRoot, () => 0);
                    dictRootToRootCount[strRoot] = nOccurrenceCount + 1;
                }
            }

            var dictRootToColorIndex = new Dictionary<string, int>();
            int nCurrentColor = 0;
            int nItem = 0;
            foreach (var result in listResultsSorted)
            {
                var listLemmasPart = dictResultToCachedGlosses[result];

                int nColorIndex;
                if (listLemmasPart.SelectMany(l => l.Roots).Any())
                {
                    // Use the color of the most frequently occurring root
                    string strRootLeastOccurring = listLemmasPart.SelectMany(l => l.Roots)
                        .OrderByDescending(str => dictRootToRootCount.GetValueOrDefault(str, 0)).First();
                    // The lambda runs only when a root is seen for the first time, so the counter
                    // advances once per distinct dominant root. Results sharing that root share a
                    // color. For example, if root A appears in three results and root B in one,
                    // every A-dominated result gets 0 and the first B-dominated result gets 1.
                    nColorIndex = dictRootToColorIndex.GetOrAddValue(strRootLeastOccurring, () => nCurrentColor++);
                }
                else
                {
                    // No roots available, so use a unique instance
                    nColorIndex = nCurrentColor++;
                }

                string strText;
                string strTooltip = null;
                // When none of the lemmas could be resolved, the slice still appears with its
                // count, but with blank text and an explanatory tooltip.
                if (listLemmasPart.Count == 0)
                {
                    strText = "";
                    strTooltip = OurResources.GuidePanelTranslationSectionNoEquivalent;
                }
                else
                {
                    // A lemma with empty text shows as the ellipsis, so a multi-lemma label keeps
                    // one slot per lemma. For example, two lemmas where the second is empty render
                    // as "X + …".
                    strText = listLemmasPart.Select(l => l.LemmaText.DefaultIfEmpty(c_strEllipsis)).Join(" + ");
                    strTooltip = listLemmasPart.SelectMany(l => l.Glosses).Join("; ");
                }

                listResults.Add(new RingGraphDataPoint(
                        strText,
                        strTooltip,
                        result.References.Count,
                        nColorIndex,
                        nItem < c_nNumLabels,
                        result));

                ++nItem;
            }

            return listResults.AsReadOnly();
        }

        /// <summary>
        /// Retrieves ring graph data for a lemma search (to find translations
        /// for a word) by sorting the reference count descending.
        /// </summary>
        /// <param name="seqJoinedTranslations">Seqence of <see cref="CombinedTranslationResult"/>
        /// objects for a particular lemma.</param>
        /// <param name="state"><see cref="IWorkState"/> implementation that is polled to detect 
        /// cancellation.</param>
        /// <returns>A read-only collection of <see cref="RingGraphDataPoint"/> objects.</returns>
        /// <remarks>The results will be sorted descending by occurrence count.</remarks>
        /// <exception cref="OperationCanceledException">Thrown if the operation canceled.</exception>
        public static ReadOnlyCollection<RingGraphDataPoint> GetDataPointsForLemma(
                IEnumerable<CombinedTranslationResult> seqJoinedTranslations,
                IWorkState state)
        {
            var listResults = new List<RingGraphDataPoint>();
            int nItem = 0;
            foreach (var combinedResult in seqJoinedTranslations.OrderByDescending(r => r.References.Count)
                                                        .UntilCanceled(state))
            {
                string strText = combinedResult.GetLabelText();
                listResults.Add(new RingGraphDataPoint(
                    strText,
                    null,
                    combinedResult.References.Count,
                    nItem++,
                    nItem < c_nNumLabels,
                    combinedResult));
            }

            return listResults.AsReadOnly();
        }

        /// <summary>
        /// Maps a book number to its corresponding <see cref="DensityDataColorIndex"/> instance.
        /// </summary>
        /// <param name="reference"><see cref="BibleReference"/> to map.</param>
        /// <returns><see cref="DensityDataColorIndex"/> corresponding to the <see cref="BibleReference"/>.</returns>
        internal static DensityDataColorIndex GetColorIndex(BibleReference reference)
        {
            int nBookNum = reference.GetCanonicalBookNumber();
            switch (nBookNum)
            {
                case (int)CanonicalBibleBookNumber.Genesis:
                case (int)CanonicalBibleBookNumber.Exodus:
                case (int)CanonicalBibleBookNumber.Leviticus:
                case (int)CanonicalBibleBookNumber.Numbers:
                case (int)CanonicalBibleBookNumber.Deuteronomy:
                // Pentateuch
                return new DensityDataColorIndex(0, 0);

                case (int)CanonicalBibleBookNumber.Joshua:
                case (int)CanonicalBibleBookNumber.Judges:
                case (int)CanonicalBibleBookNumber.Ruth:
                case (int)CanonicalBibleBookNumber.La1Samuel:
                case (int)CanonicalBibleBookNumber.La2Samuel:
                case (int)CanonicalBibleBookNumber.La1Kings:
                case (int)CanonicalBibleBookNumber.La2Kings:
                case (int)CanonicalBibleBookNumber.La1Chronicles:
                case (int)CanonicalBibleBookNumber.La2Chronicles:
                case (int)CanonicalBibleBookNumber.Ezra:
                case (int)CanonicalBibleBookNumber.Nehemiah:
                case (int)CanonicalBibleBookNumber.Esther:
                // History
                return new DensityDataColorIndex(0, 1);

                case (int)CanonicalBibleBookNumber.Job:
                case (int)CanonicalBibleBookNumber.Psalm:
                case (int)CanonicalBibleBookNumber.Proverbs:
                case (int)CanonicalBibleBookNumber.Ecclesiastes:
                case (int)CanonicalBibleBookNumber.SongsOfSolomon:
                case (int)CanonicalBibleBookNumber.Lamentations:
                // Job through Lamentations, the poetic and wisdom books, share one section color.
                return new DensityDataColorIndex(0, 2);

                case (int)CanonicalBibleBookNumber.Isaiah:
                case (int)CanonicalBibleBookNumber.Jeremiah:
                case (int)CanonicalBibleBookNumber.Ezekiel:
                case (int)CanonicalBibleBookNumber.Daniel:
                // Major Prophets
                return new DensityDataColorIndex(0, 3);

                case (int)CanonicalBibleBookNumber.Hosea:
                case (int)CanonicalBibleBookNumber.Joel:
                case (int)CanonicalBibleBookNumber.Amos:
                case (int)CanonicalBibleBookNumber.Obadiah:
                case (int)CanonicalBibleBookNumber.Jonah:
                case (int)CanonicalBibleBookNumber.Micah:
                case (int)CanonicalBibleBookNumber.Nahum:
                case (int)CanonicalBibleBookNumber.Habakkuk:
                case (int)CanonicalBibleBookNumber.Zephaniah:
                case (int)CanonicalBibleBookNumber.Haggai:
                case (int)CanonicalBibleBookNumber.Zechariah:
                case (int)CanonicalBibleBookNumber.Malachi:
                // Minor Prophets
                return new DensityDataColorIndex(0, 4);

                case (int)CanonicalBibleBookNumber.Matthew:
                case (int)CanonicalBibleBookNumber.Mark:
                case (int)CanonicalBibleBookNumber.Luke:
                case (int)CanonicalBibleBookNumber.John:
                // Gospel
                return new DensityDataColorIndex(1, 0);

                case (int)CanonicalBibleBookNumber.Acts:
                // Acts
                return new DensityDataColorIndex(1, 1);

                case (int)CanonicalBibleBookNumber.Romans:
                case (int)CanonicalBibleBookNumber.La1Corinthians:
                case (int)CanonicalBibleBookNumber.La2Corinthians:
                case (int)CanonicalBibleBookNumber.Galatians:
                case (int)CanonicalBibleBookNumber.Ephesians:
                case (int)CanonicalBibleBookNumber.Philippians:
                case (int)CanonicalBibleBookNumber.Colossians:
                case (int)CanonicalBibleBookNumber.La1Thessalonians:
                case (int)CanonicalBibleBookNumber.La2Thessalonians:
                case (int)CanonicalBibleBookNumber.La1Timothy:
                case (int)CanonicalBibleBookNumber.La2Timothy:
                case (int)CanonicalBibleBookNumber.Titus:
                case (int)CanonicalBibleBookNumber.Philemon:
                // Pauline Epistles
                return new DensityDataColorIndex(1, 2);

                case (int)CanonicalBibleBookNumber.Hebrews:
                case (int)CanonicalBibleBookNumber.James:
                case (int)CanonicalBibleBookNumber.La1Peter:
                case (int)CanonicalBibleBookNumber.La2Peter:
                case (int)CanonicalBibleBookNumber.La1John:
                case (int)CanonicalBibleBookNumber.La2John:
                case (int)CanonicalBibleBookNumber.La3John:
                case (int)CanonicalBibleBookNumber.Jude:
                // General Epistles
                return new DensityDataColorIndex(1, 3);

                case (int)CanonicalBibleBookNumber.Revelation:
                // Revelation and any book number not listed above, including books outside these
                // sections, all get the last New Testament color.
                default:
                // Apocalypse
                return new DensityDataColorIndex(1, 4);
            }
        }
    }
}
