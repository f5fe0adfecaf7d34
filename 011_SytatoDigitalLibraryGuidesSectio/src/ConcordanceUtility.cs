/*
 * Turns aligned verse columns, which pair translation words with original-language words, into
 * rich-text runs in which words matching hits or marks are grouped and styled through
 * caller-supplied factories. Each column's highlight is derived from its original words, matched
 * either by word number (StringReference) or by lemma (LemmaReference), and Mark outranks Hit,
 * which outranks None. All rich-text methods share one grouping loop: adjacent words with the same
 * highlight collect in a StringBuilder and are flushed as one run through CreateRun when the
 * highlight changes. The tuple methods precompute word/highlight pairs and a center position, and
 * the summary methods render such pairs later. The rich-text methods are iterators, so their
 * argument checks and all their work run only when the result is enumerated.
 */
#region Using Directives
using System;
using System.Collections.ObjectModel;
using Sytato.Utility;
using Sytato.DigitalLibrary.Resources;
using Sytato.DataTypes;
using System.Collections.Generic;
using System.Text;
using Sytato.Utility.Windows;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using System.Linq;
using Sytato.DataTypes.Specific;
using Sytato.RichText;
using Sytato.DigitalLibrary.Utility;
#endregion

namespace Sytato.DigitalLibrary.Guides.Sections
{
    internal static class ConcordanceUtility
    {
        /// <summary>
        /// Values are ordered by strength, and the container GetHighlight keeps the numerically
        /// largest word highlight, so Mark (2) beats Hit (1), which beats None (0); reordering
        /// these values would change which highlight a container shows.
        /// </summary>
        internal enum ConcordanceHighlight : int
        {
            None = 0,
            Hit = 1,
            Mark = 2,
        }
        
        
        /// <summary>
        /// Delegates to the six-argument overload with no hits, marks or factories, so every word
        /// gets None and every run is a plain RichTextRun built by CreateRun.
        /// </summary>
        public static IEnumerable<RichTextElement> GetTranslatedRichTextForReference(IEnumerable<TextAlignmentColumnBase> seqAlignment)
        {
            foreach (RichTextElement element in GetTranslatedRichTextForReference(seqAlignment, null, null, null, null, null))
            {
                yield return element;
            }
        }

        /// <summary>
        /// Highlights translation words whose original words' word numbers appear in seqHits. No
        /// mark or plain-run factory is passed, so non-hit runs are plain RichTextRuns. Because the
        /// delegated overload is an iterator, its null check on fnCreateHit throws only when
        /// enumeration starts.
        /// </summary>
        public static IEnumerable<RichTextElement> GetTranslatedRichTextForReference(IEnumerable<TextAlignmentColumnBase> seqAlignment, IEnumerable<StringReference> seqHits, Func<string, RichTextRun> fnCreateHit)
        {
            foreach (RichTextElement element in GetTranslatedRichTextForReference(seqAlignment, seqHits, null, fnCreateHit, null, null))
            {
                yield return element;
            }
        }

        /// <summary>
        /// Lemma-based variant: a column's highlight comes from the LemmaReference GetHighlight
        /// overload, which yields only None or Hit, so no mark factory is ever needed here.
        /// </summary>
        public static IEnumerable<RichTextElement> GetTranslatedRichTextForReference(IEnumerable<TextAlignmentColumnBase> seqAlignment, IEnumerable<LemmaReference> seqHits, Func<string, RichTextRun> fnCreateHit)
        {
            // Like every check in these iterator bodies, this runs at the first MoveNext, not at
            // the call.
            if (seqHits != null && fnCreateHit == null)
            {
                throw new ArgumentNullException("fnCreateHit", "fnCreateHit must be specified when highlighting hits.");
            }
            // Columns that are not containers, or whose translation line is not a
            // TextAlignmentTranslationWord, add nothing to the list, so they never split or join
            // runs.
            List<TupleStruct<string, ConcordanceHighlight>> listWords = new List<TupleStruct<string, ConcordanceHighlight>>();
            foreach (TextAlignmentColumnBase column in seqAlignment)
            {
                TextAlignmentContainer container = column as TextAlignmentContainer;
                if (container != null)
                {
                    ConcordanceHighlight highlight = GetHighlight(container, seqHits);
                    if (container.TranslationLine is TextAlignmentTranslationWord)
                    {
                        listWords.Add(new TupleStruct<string, ConcordanceHighlight>(((TextAlignmentTranslationWord)container.TranslationLine).Value, highlight));
                    }
                }
            }
            ConcordanceHighlight currentHighlight = ConcordanceHighlight.None;
            StringBuilder sb = new StringBuilder();
            foreach (TupleStruct<string, ConcordanceHighlight> tuple in listWords)
            {
                // For a highlighted buffer, the last character is held back so the highlight does
                // not cover it; with space-separated words that is the trailing space, which stays
                // in the buffer and starts the next run. Trace: None "in", None "the", Hit
                // "beginning", None "God" gives the runs "in the " (None), "beginning" (Hit) and "
                // God " (None).
                int length = IsHighlighted(currentHighlight) ? sb.Length - 1 : sb.Length;

                // Before the first word the length is 0, so the opening highlight is adopted
                // without emitting an empty run. A change of highlight with text pending flushes
                // exactly the first length characters.
                if (length > 0 && currentHighlight != tuple.Second)
                {
                    yield return CreateRun(sb.ToString(0, length), currentHighlight, fnCreateHit, null, null);
                    sb.Remove(0, length);
                }

                currentHighlight = tuple.Second;
                sb.AppendFormat("{0} ", tuple.First);
            }
            // The final run is flushed whole, so it keeps its trailing space even when
            // highlighted.
            if (sb.Length > 0)
            {
                yield return CreateRun(sb.ToString(), currentHighlight, fnCreateHit, null, null);
            }
        }

        /// <summary>
        /// Gets the strings and the corresponding highlights for the translated tuples.
        /// </summary>
        public static ReadOnlyCollection<TupleStruct<string, ConcordanceHighlight>> GetTranslatedTuples(IEnumerable<TextAlignmentColumnBase> seqAlignment, IEnumerable<StringReference> seqHits, IEnumerable<StringReference> seqMarks, out int nCenterColumnWordIndex, out int nLength, out string strPrimaryWord)
        {
            // Build a list of containers with translated words, with the proper highlights
            List<TupleStruct<TextAlignmentContainer, ConcordanceHighlight>> listContainers = new List<TupleStruct<TextAlignmentContainer, ConcordanceHighlight>>();
            // Only containers with a translation word are kept, so indexes into listContainers
            // match indexes into the returned collection, and nCenterColumnWordIndex can be used
            // against that collection.
            foreach (TextAlignmentContainer container in seqAlignment.OfType<TextAlignmentContainer>())
            {
                if (container.TranslationLine is TextAlignmentTranslationWord)
                {
                    ConcordanceHighlight highlight = GetHighlight(container, seqHits, seqMarks);
                    listContainers.Add(TupleStruct.Create(container, highlight));
                }
            }

            // The center is the first Mark container that is also primary. When none exists,
            // FindIndex returns -1, nLength stays 0 and strPrimaryWord stays null.
            nCenterColumnWordIndex = listContainers.FindIndex(t => t.Second == ConcordanceHighlight.Mark && t.First.IsPrimary);
            nLength = 0;
            strPrimaryWord = null;

            if (nCenterColumnWordIndex >= 0)
            {
                strPrimaryWord = ((TextAlignmentTranslationWord)listContainers[nCenterColumnWordIndex].First.TranslationLine).Value;

                // Counts the contiguous Mark block forward from the primary column, including that
                // column itself.
                for (int i = nCenterColumnWordIndex; i < listContainers.Count && listContainers[i].Second == ConcordanceHighlight.Mark; ++i)
                {
                    nLength += 1;
                }

                // Extends the block backward and moves the index to its first column. Example:
                // highlights None, Mark, Mark(primary), Mark, None give start 2 and length 2 after
                // the forward loop, then start 1 and length 3 here.
                while (nCenterColumnWordIndex > 0 && listContainers[nCenterColumnWordIndex - 1].Second == ConcordanceHighlight.Mark)
                {
                    nLength += 1;
                    --nCenterColumnWordIndex;
                }
            }

            // The cast cannot fail, because listContainers holds only containers whose
            // TranslationLine passed the type test above.
            return (from t in listContainers select TupleStruct.Create(((TextAlignmentTranslationWord)t.First.TranslationLine).Value, t.Second)).ToList().AsReadOnly();
        }

        public static ReadOnlyCollection<TupleStruct<TextAlignmentOriginalWord, ConcordanceHighlight>> GetOriginalTuples(IEnumerable<TextAlignmentColumnBase> seqAlignment, IEnumerable<StringReference> seqHits, IEnumerable<StringReference> seqMarks, out int nCenterColumnWordVersePosition)
        {
            List<TupleStruct<TextAlignmentOriginalWord, ConcordanceHighlight>> listWords = new List<TupleStruct<TextAlignmentOriginalWord, ConcordanceHighlight>>();
            // Words keep container order rather than verse order;
            // GetOriginalSummaryRichTextForReference sorts them by VersePosition when rendering.
            foreach (TextAlignmentContainer container in seqAlignment.OfType<TextAlignmentContainer>())
            {
                // Containers whose OriginalLine is a TextAlignmentCellReferenceBase contribute no
                // words.
                if (!(container.OriginalLine is TextAlignmentCellReferenceBase))
                {
                    foreach (TextAlignmentOriginalWord word in Sytato.DigitalLibrary.Resources.ReverseInterlinear.TextAlignmentContainerUtility.GetOriginalWords(container))
                    {
                        ConcordanceHighlight highlight = GetHighlight(word, seqHits, seqMarks);
                        listWords.Add(TupleStruct.Create(word, highlight));
                    }
                }
            }

            TupleStruct<TextAlignmentOriginalWord, ConcordanceHighlight> centerColumn;
            // The center is the VersePosition of the first Mark word in container order, or -1
            // when TryFirst finds no Mark tuple.
            nCenterColumnWordVersePosition = listWords.TryFirst(word => word.Second == ConcordanceHighlight.Mark, out centerColumn) ? centerColumn.First.VersePosition : -1;

            return listWords.AsReadOnly();
        }

        /// <summary>
        /// Renders pairs that already carry their highlight, such as the output of
        /// GetTranslatedTuples. seqHits and seqMarks are read only by the checks below, where they
        /// decide whether the hit and mark factories are required.
        /// </summary>
        public static IEnumerable<RichTextElement> GetTranslatedSummaryRichTextForReference(IEnumerable<TupleStruct<string, ConcordanceHighlight>> seqWords, IEnumerable<StringReference> seqHits, IEnumerable<StringReference> seqMarks, Func<string, RichTextRun> fnCreateHit, Func<string, RichTextRun> fnCreateMark, Func<string, RichTextRun> fnCreateNone)
        {
            if (seqHits != null && fnCreateHit == null)
            {
                throw new ArgumentNullException("fnCreateHit", "fnCreateHit must be specified when highlighting hits.");
            }
            if (seqMarks != null && fnCreateMark == null)
            {
                throw new ArgumentNullException("fnCreateMark", "fnCreateMark must be specified when highlighting marks.");
            }

            ConcordanceHighlight currentHighlight = ConcordanceHighlight.None;
            StringBuilder sb = new StringBuilder();
            foreach (TupleStruct<string, ConcordanceHighlight> tuple in seqWords)
            {
                // Same hold-back rule as the other renderers: the trailing space of a highlighted
                // run moves into the next run.
                int length = IsHighlighted(currentHighlight) ? sb.Length - 1 : sb.Length;

                if (length > 0 && currentHighlight != tuple.Second)
                {
                    yield return CreateRun(sb.ToString(0, length), currentHighlight, fnCreateHit, fnCreateMark, fnCreateNone);
                    sb.Remove(0, length);
                }

                currentHighlight = tuple.Second;
                sb.AppendFormat("{0} ", tuple.First);
            }
            if (sb.Length > 0)
            {
                yield return CreateRun(sb.ToString(), currentHighlight, fnCreateHit, fnCreateMark, fnCreateNone);
            }
        }

        /// <summary>
        /// Like the translated summary, but words are sorted by VersePosition before grouping, so
        /// runs follow the original text's verse order. Each word contributes its Form plus one
        /// space.
        /// </summary>
        public static IEnumerable<RichTextElement> GetOriginalSummaryRichTextForReference(IEnumerable<TupleStruct<TextAlignmentOriginalWord, ConcordanceHighlight>> seqWords, IEnumerable<StringReference> seqHits, IEnumerable<StringReference> seqMarks, Func<string, RichTextRun> fnCreateHit, Func<string, RichTextRun> fnCreateMark, Func<string, RichTextRun> fnCreateNone)
        {
            if (seqHits != null && fnCreateHit == null)
            {
                throw new ArgumentNullException("fnCreateHit", "fnCreateHit must be specified when highlighting hits.");
            }
            if (seqMarks != null && fnCreateMark == null)
            {
                throw new ArgumentNullException("fnCreateMark", "fnCreateMark must be specified when highlighting marks.");
            }

            ConcordanceHighlight currentHighlight = ConcordanceHighlight.None;
            StringBuilder sb = new StringBuilder();
            // OrderBy is a stable sort, so words sharing a VersePosition keep their input order.
            foreach (TupleStruct<TextAlignmentOriginalWord, ConcordanceHighlight> tuple in seqWords.OrderBy(w => w.First.VersePosition))
            {
                int length = IsHighlighted(currentHighlight) ? sb.Length - 1 : sb.Length;

                if (length > 0 && currentHighlight != tuple.Second)
                {
                    yield return CreateRun(sb.ToString(0, length), currentHighlight, fnCreateHit, fnCreateMark, fnCreateNone);
                    sb.Remove(0, length);
                }

                currentHighlight = tuple.Second;
                sb.AppendFormat("{0} ", tuple.First.Form);
            }
            if (sb.Length > 0)
            {
                yield return CreateRun(sb.ToString(), currentHighlight, fnCreateHit, fnCreateMark, fnCreateNone);
            }
        }

        #region Original Text Graphical (disambiguated)

        /// <summary>
        /// Core translated renderer behind the two- and three-argument overloads. It matches by
        /// word number, gives marks precedence over hits, and uses fnCreateNone for unhighlighted
        /// runs when one is supplied.
        /// </summary>
        public static IEnumerable<RichTextElement> GetTranslatedRichTextForReference(IEnumerable<TextAlignmentColumnBase> seqAlignment, IEnumerable<StringReference> seqHits, IEnumerable<StringReference> seqMarks, Func<string, RichTextRun> fnCreateHit, Func<string, RichTextRun> fnCreateMark, Func<string, RichTextRun> fnCreateNone = null)
        {
            if (seqHits != null && fnCreateHit == null)
            {
                throw new ArgumentNullException("fnCreateHit", "fnCreateHit must be specified when highlighting hits.");
            }
            if (seqMarks != null && fnCreateMark == null)
            {
                throw new ArgumentNullException("fnCreateMark", "fnCreateMark must be specified when highlighting marks.");
            }

            List<TupleStruct<string, ConcordanceHighlight>> listWords = new List<TupleStruct<string, ConcordanceHighlight>>();
            foreach (TextAlignmentColumnBase column in seqAlignment)
            {
                TextAlignmentContainer container = column as TextAlignmentContainer;
                if (container != null)
                {
                    // The highlight is computed for every container, but it is kept only when the
                    // translation line is a word.
                    ConcordanceHighlight highlight = GetHighlight(container, seqHits, seqMarks);
                    if (container.TranslationLine is TextAlignmentTranslationWord)
                    {
                        listWords.Add(new TupleStruct<string, ConcordanceHighlight>(((TextAlignmentTranslationWord)container.TranslationLine).Value, highlight));
                    }
                }
            }

            ConcordanceHighlight currentHighlight = ConcordanceHighlight.None;
            StringBuilder sb = new StringBuilder();
            foreach (TupleStruct<string, ConcordanceHighlight> tuple in listWords)
            {
                int length = IsHighlighted(currentHighlight) ? sb.Length - 1 : sb.Length;

                if (length > 0 && currentHighlight != tuple.Second)
                {
                    yield return CreateRun(sb.ToString(0, length), currentHighlight, fnCreateHit, fnCreateMark, fnCreateNone);
                    sb.Remove(0, length);
                }

                currentHighlight = tuple.Second;
                sb.AppendFormat("{0} ", tuple.First);
            }
            if (sb.Length > 0)
            {
                yield return CreateRun(sb.ToString(), currentHighlight, fnCreateHit, fnCreateMark, fnCreateNone);
            }
        }

        /// <summary>
        /// Renders original-language text across all containers in VersePosition order. Highlights
        /// are taken per word rather than per container, so one container can split into several
        /// runs.
        /// </summary>
        public static IEnumerable<RichTextElement> GetOriginalRichTextForReference(IEnumerable<TextAlignmentColumnBase> seqAlignment, IEnumerable<StringReference> seqHits, IEnumerable<StringReference> seqMarks, Func<string, RichTextRun> fnCreateHit, Func<string, RichTextRun> fnCreateMark, Func<string, RichTextRun> fnCreateNone = null)
        {
            if (seqHits != null && fnCreateHit == null)
            {
                throw new ArgumentNullException("fnCreateHit", "fnCreateHit must be specified when highlighting hits.");
            }
            if (seqMarks != null && fnCreateMark == null)
            {
                throw new ArgumentNullException("fnCreateMark", "fnCreateMark must be specified when highlighting marks.");
            }

            // The query is deferred and executes when the foreach below starts. GetOriginalWords
            // is called here with true as its second argument, unlike the tuple methods.
            var words = from container in seqAlignment.OfType<TextAlignmentContainer>()
                        from word in Sytato.DigitalLibrary.Resources.ReverseInterlinear.TextAlignmentContainerUtility.GetOriginalWords(container, true)
                        orderby word.VersePosition
                        select new { Word = word, Highlight = GetHighlight(word, seqHits, seqMarks) };

            ConcordanceHighlight currentHighlight = ConcordanceHighlight.None;
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var tuple in words)
            {
                int length = IsHighlighted(currentHighlight) ? stringBuilder.Length - 1 : stringBuilder.Length;

                if (length > 0 && currentHighlight != tuple.Highlight)
                {
                    yield return CreateRun(stringBuilder.ToString(0, length), currentHighlight, fnCreateHit, fnCreateMark, fnCreateNone);
                    stringBuilder.Remove(0, length);
                }

                currentHighlight = tuple.Highlight;
                // Words are joined as Form followed by Suffix with no added space. The
                // one-character hold-back still applies, so the last character of a highlighted
                // word's Form or Suffix moves into the next run.
                stringBuilder.AppendFormat("{0}{1}", tuple.Word.Form, tuple.Word.Suffix);
            }

            if (stringBuilder.Length > 0)
            {
                yield return CreateRun(stringBuilder.ToString(), currentHighlight, fnCreateHit, fnCreateMark, fnCreateNone);
            }
        }
        #endregion

        /// <summary>
        /// Selects the factory by highlight. None uses fnCreateNone, or else a RichTextRun with
        /// only Text set. The public methods' checks require the hit and mark factories whenever
        /// hits or marks are supplied.
        /// </summary>
        private static RichTextRun CreateRun(string strText, ConcordanceHighlight highlight, Func<string, RichTextRun> fnCreateHit, Func<string, RichTextRun> fnCreateMark, Func<string, RichTextRun> fnCreateNone)
        {
            switch (highlight)
            {
                case ConcordanceHighlight.Hit:
                    return fnCreateHit(strText);
                case ConcordanceHighlight.Mark:
                    return fnCreateMark(strText);
                default:
                    if (fnCreateNone == null)
                    {
                        return new RichTextRun {
                            Text = strText
                        };
                    }
                    else
                    {
                        return fnCreateNone(strText);
                    }
            }
        }

        /// <summary>
        /// Takes a nullable so that a missing value counts as unhighlighted; callers here pass a
        /// plain enum value, which converts implicitly.
        /// </summary>
        private static bool IsHighlighted(ConcordanceHighlight? highlight)
        {
            return highlight.HasValue && highlight.Value != ConcordanceHighlight.None;
        }

        /// <summary>
        /// Returns the strongest highlight among the container's original words. When both
        /// sequences are null, it skips enumerating the words and returns None.
        /// </summary>
        private static ConcordanceHighlight GetHighlight(TextAlignmentContainer container, IEnumerable<StringReference> seqHits, IEnumerable<StringReference> seqMarks)
        {
            ConcordanceHighlight containerHighlight = ConcordanceHighlight.None;
            if (seqHits != null || seqMarks != null)
            {
                foreach (TextAlignmentOriginalWord word in Sytato.DigitalLibrary.Resources.ReverseInterlinear.TextAlignmentContainerUtility.GetOriginalWords(container))
                {
                    ConcordanceHighlight wordHighlight = GetHighlight(word, seqHits, seqMarks);
                    if (wordHighlight > containerHighlight)
                    {
                        containerHighlight = wordHighlight;
                    }
                    // Mark is the largest value, so no later word can raise the result and the
                    // loop stops early.
                    if (wordHighlight == ConcordanceHighlight.Mark)
                    {
                        break;
                    }
                }
            }
            return containerHighlight;
        }

        private static ConcordanceHighlight GetHighlight(TextAlignmentOriginalWord word, IEnumerable<StringReference> seqHits, IEnumerable<StringReference> seqMarks)
        {
            // Marks are tested first, so a word number present in both sequences counts as a Mark.
            // Each call scans the sequences linearly.
            if (seqMarks != null && seqMarks.Any(sr => sr == word.WordNumber))
            {
                return ConcordanceHighlight.Mark;
            }
            if (seqHits != null && seqHits.Any(sr => sr == word.WordNumber))
            {
                return ConcordanceHighlight.Hit;
            }
            return ConcordanceHighlight.None;
        }

        /// <summary>
        /// Flattens the lemmas of all the container's original words in order and slides the hit
        /// lemma list over them. Hit is set after each matching lemma, and a later mismatch only
        /// breaks the inner loop without clearing it, so any window whose first lemma equals the
        /// first hit lemma yields Hit. Example: container lemmas A, B, C and hits B, X give
        /// lastStart 1; at i 1, B matches, so the result is Hit even though C differs from X.
        /// </summary>
        private static ConcordanceHighlight GetHighlight(TextAlignmentContainer container, IEnumerable<LemmaReference> seqHits)
        {
            ConcordanceHighlight containerHighlight = ConcordanceHighlight.None;
            if (seqHits != null)
            {
                LemmaReference[] containerLemmas = Sytato.DigitalLibrary.Resources.ReverseInterlinear.TextAlignmentContainerUtility.GetOriginalWords(container).Where(w => w.Lemmas.Any()).SelectMany(w => w.Lemmas).ToArray();
                LemmaReference[] hitLemmas = seqHits.ToArray();
                int hitCount = hitLemmas.Length;
                // When there are more hit lemmas than container lemmas, lastStart is negative and
                // the loop never runs. An empty hit list also leaves None, because the inner loop
                // has no steps.
                for (int lastStart = containerLemmas.Length - hitLemmas.Length, i = 0; i <= lastStart; i++)
                {
                    for (int j = 0; j < hitCount; j++)
                    {
                        ConcordanceHighlight lemmaHighlight = containerLemmas[i + j] == hitLemmas[j] ? ConcordanceHighlight.Hit : ConcordanceHighlight.None;
                        if (lemmaHighlight == ConcordanceHighlight.None)
                        {
                            break;
                        }
                        containerHighlight = lemmaHighlight;
                    }
                }
            }
            return containerHighlight;
        }

        #region Exposed Helper Methods

        /// <summary>
        /// Returns the document position of the first hit translation.
        /// </summary>
        public static int GetFirstHitDocumentPosition(IEnumerable<TextAlignmentColumnBase> seqAlignment, IEnumerable<LemmaReference> seqHits)
        {
            // Finds the first container, in sequence order, with any original word carrying any
            // lemma in seqHits. Membership is tested per lemma, not by the sequence window
            // GetHighlight uses. When no container matches, FirstOrDefault yields 0.
            return seqAlignment.OfType<TextAlignmentContainer>().Where(delegate(TextAlignmentContainer container)
            {
                return Sytato.DigitalLibrary.Resources.ReverseInterlinear.TextAlignmentContainerUtility.GetOriginalWords(container).Any(delegate(TextAlignmentOriginalWord w)
                {
                    return w.Lemmas.Any(l => seqHits.Contains(l));
                });
            }).Select(container => container.FirstDocumentPosition).FirstOrDefault();
        }

        /// <summary>
        /// Returns the document position of the first hit translation.
        /// </summary>
        public static int GetFirstHitDocumentPosition(IEnumerable<TextAlignmentColumnBase> seqAlignment, IEnumerable<StringReference> seqHits)
        {
            // Same search, but it matches original word numbers against seqHits; when no container
            // matches, the result is 0.
            return seqAlignment.OfType<TextAlignmentContainer>().Where(delegate(TextAlignmentContainer container)
            {
                return Sytato.DigitalLibrary.Resources.ReverseInterlinear.TextAlignmentContainerUtility.GetOriginalWords(container).Any(w => seqHits.Contains(w.WordNumber));
            }).Select(container => container.FirstDocumentPosition).FirstOrDefault();
        }
        #endregion
    }
}
