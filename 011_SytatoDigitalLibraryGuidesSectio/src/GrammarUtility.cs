/*
 * Builds a display model for one grammatical search hit in a reverse-interlinear resource. The
 * hit's references are merged into one range in the data type of the supplied superset references.
 * Each verse of that range takes its alignment from a shared cache, which is filled from the
 * resource on a miss. The translated and original words are turned into rich-text runs: hit text
 * is black, and marked text also gets a shaded background. A positive mark position yields a
 * present-hit model; otherwise the result is a not-present model with the associated resource's
 * title, or null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Guides.Sections.Controls;
using Sytato.DigitalLibrary.Resources.GrammaticalRelationships;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    public static class GrammarUtility
    {

        /// <summary>
        /// Only runs for marks get this background; runs for plain hits set just the foreground
        /// color.
        /// </summary>
        public static readonly Color32 MarkBackgroundColor = Color32.FromArgb(255, 248, 228, 205);
        public static readonly Color32 HitForegroundColor = Color32.FromArgb(255, 0, 0, 0);

        /// <summary>
        /// Both sequences must be non-empty, because First throws on an empty one. No references
        /// gives null, and one is returned as is. Several are sorted and spanned from the first
        /// one's start point to the last one's end point, so refs in verses 3 and 7 become the
        /// range 3–7.
        /// </summary>
        public static BibleReference ConvertAndMergeReferences(IEnumerable<BibleReference> seqInputRefereces, IEnumerable<BibleReference> seqReferenceSuperSet)
        {
            var referenceSuperSetDataType = seqReferenceSuperSet.First().DataType;

            // The object casts force a reference comparison of data types. Only the first input is
            // checked. When it matches, the inputs are used unconverted and are not filtered
            // against the supersets.
            var refs =
                (object) seqInputRefereces.First().DataType == (object) referenceSuperSetDataType ?
                seqInputRefereces.ToList() :
                ConvertToIntersectingReferences(seqInputRefereces, seqReferenceSuperSet)
                .ToList();
            if (refs.Count == 0)
            {
                return null;
            }
            else if (refs.Count == 1)
            {
                return refs.First();
            }

            refs.Sort();
            return referenceSuperSetDataType.CreateReferenceRange(refs.First().StartPoint, refs.Last().EndPoint);

        }

        /// <summary>
        /// Returns null when no merged reference exists, or when no catalog entry is found for the
        /// associated resource.
        /// </summary>
        public static GrammaticalHitModel CreateGrammaticalHits(
            IWorkState state, LibraryCatalog libraryCatalog, ReverseInterlinearResource resource,
            GrammaticalHit hit, IEnumerable<BibleReference> seqReferenceSupersets,
            Resource resAssociated,
            IDictionary<BibleReference, ReadOnlyCollection<TextAlignmentColumnBase>> dictReferenceToAlignment)
        {
            BibleReference refSingle = ConvertAndMergeReferences(hit.References, seqReferenceSupersets);
            if (refSingle == null)
            {
                return null;
            }

            IEnumerable<StringReference> seqHits = hit.Hits.Downcast<DataTypeReference, StringReference>();
            IEnumerable<StringReference> seqMarks = hit.Marks.Downcast<DataTypeReference, StringReference>();

            // The two factories are passed to ConcordanceUtility, which chooses between them for
            // each run it produces.
            Func<string, RichTextRun> funcRichTextRun = (s) => new RichTextRun()
            {
                Text = s,
                FontColor = HitForegroundColor,
            };
            Func<string, RichTextRun> funcRichTextRunMarks = (s) => new RichTextRun()
            {
                Text = s,
                FontColor = HitForegroundColor,
                BackgroundColor = MarkBackgroundColor,
            };

            List<RichTextElement> listRteOT = new List<RichTextElement>();
            List<RichTextElement> listRteOTOriginal = new List<RichTextElement>();

            FlowDirection flowDirection = FlowDirection.LeftToRight;
            TextScript? textScript = null;
            ReverseInterlinearReference rir = null;

            foreach (BibleReference refCurrent in BibleReferenceUtility.EnumerateVerses(refSingle.StartPoint, refSingle.EndPoint))
            {
                // The caller's dictionary is shared, so alignments fetched here stay cached for
                // later calls.
                IDictionary<BibleReference, ReadOnlyCollection<TextAlignmentColumnBase>> dict = dictReferenceToAlignment;
                BibleReference refLocal = refCurrent;

                // On a miss, the alignment is loaded on the current async work item and stored
                // under the verse.
                ReadOnlyCollection<TextAlignmentColumnBase> seqAlignment = dict.GetOrAddValue(refLocal, () => resource.GetTextAlignment(AsyncWorkItem.Current, refCurrent));

                // Script and direction are detected only once, from the first non-null
                // original-word form in any verse. If no form is found, the direction stays
                // left-to-right.
                if (textScript == null)
                {
                    var strOT =
                    seqAlignment
                        .OfType<TextAlignmentContainer>()
                        .SelectMany(container => container.GetOriginalWords(true))
                        .Select(w => w.Form)
                        .WhereNotNull()
                        .FirstOrDefault();
                    if (strOT != null)
                    {
                        textScript = UnicodeUtility.GetTextScriptCode(strOT);
                        flowDirection = UnicodeUtility.IsRightToLeft(textScript.Value) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                    }
                }

                if (rir == null)
                {

                    // Only a positive position counts as found. The reference built from it uses
                    // the whole merged range, not just the current verse.
                    int nPos = ConcordanceUtility.GetFirstHitDocumentPosition(seqAlignment, seqMarks);
                    if (nPos > 0)
                    {
                        rir = new ReverseInterlinearReference(resource.GetAssociatedResourceId(), refSingle, nPos);
                    }
                }

                // Verses with empty alignments add no runs to either list.
                if (seqAlignment.Count > 0)
                {
                    // Add the words from the English text.
                    listRteOT.AddRange(ConcordanceUtility.GetTranslatedRichTextForReference(seqAlignment, seqHits, seqMarks,
                    funcRichTextRun, funcRichTextRunMarks));

                    // Add the words from the original (OT/NT) text.
                    listRteOTOriginal.AddRange(ConcordanceUtility.GetOriginalRichTextForReference(seqAlignment, seqHits, seqMarks,
                        funcRichTextRun, funcRichTextRunMarks));
                }
            }
            if (rir != null)
            {
                // The associated id is looked up only when an associated resource was supplied.
                string strAssociatedId = resAssociated == null ? null : GrammaticalHitUtility.GetAssociatedResourceId(resAssociated, refSingle);
                // Hebrew is used as the default when no original-word form was found to detect a
                // script.
                TextScript textScriptDefault = textScript ?? TextScript.Hebrew;

                return new GrammaticalHitPresent(rir, listRteOTOriginal, listRteOT, strAssociatedId, flowDirection, textScriptDefault);
            }

            // Only the title field is requested for the not-present model.
            ResourceInfo? info = libraryCatalog.GetResourceInfo(resource.GetAssociatedResourceId(), new ResourceFieldSet(ResourceField.Title));
            if (info == null)
            {
                return null;
            }
            return new GrammaticalHitNotPresent(refSingle, info.Value.Title);

        }

        /// <summary>
        /// One reference may convert into several. Conversion results are cast with as. Results are
        /// kept only when they intersect at least one superset reference.
        /// </summary>
        private static ReadOnlyCollection<BibleReference> ConvertToIntersectingReferences(IEnumerable<BibleReference> listReferences, IEnumerable<BibleReference> referenceSuperSets)
        {

            BibleDataType dtrDataType = referenceSuperSets.First().DataType;
            ReadOnlyCollection<BibleReference> listConvertedReferences = listReferences.SelectMany(r => r.ConvertTo(dtrDataType).Select(cr => cr as BibleReference)).ToList().AsReadOnly();

            return listConvertedReferences.Where(cr => referenceSuperSets.Any(rs => rs.Intersects(cr))).WhereNotNull().ToList().AsReadOnly();
        }

    }
}
