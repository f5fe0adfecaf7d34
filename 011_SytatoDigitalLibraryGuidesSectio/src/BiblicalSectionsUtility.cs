/*
 * Builds rich-text content and media picks for Bible guide sections. GetAllInfo and GetInfo stream
 * one paragraph: a link built from a knowledgebase id and a bold label, then the Bible references,
 * ordered so those that intersect the guide key come first. GetInfo renders only the first ten
 * references and places the rest behind a "more" link built by GetMoreLinkRichText. GetMedia
 * passes the passage's people, place and thing ids to a ranked media search capped at twenty
 * results. GetResourceMediaThumbnailItem turns one result into a titled thumbnail, and
 * GetBestMediaItem takes the head of an already sorted list.
 */
#region Using Directives
namespace Sytato.DigitalLibrary.Guides.Sections
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using Sytato.DataTypes;
    using Sytato.DataTypes.RichText;
    using Sytato.DigitalLibrary;
    using Sytato.DigitalLibrary.Documents;
    using Sytato.DigitalLibrary.Resources;
    using Sytato.DigitalLibrary.Resources.Media;
    using Sytato.DigitalLibrary.RichText;
    using Sytato.DigitalLibrary.Searching;
    using Sytato.RichText;
    using Sytato.RichText.Conversions;
    using Sytato.Utility;
    using Sytato.Utility.IfNotNull;
    using Sytato.Utility.Threading;
    using Sytato.Utility.Windows;
    using MediaMetadata = Sytato.DigitalLibrary.MediaMetadata;

#endregion Using Directives

    public static class BiblicalSectionsUtility
    {
        #region Constants and Fields

        /// <summary>
        /// Number of references GetInfo renders in full with the Label style; with 13 references,
        /// 10 are shown and 3 go into the more link.
        /// </summary>
        private const int c_nMaxInitialReferences = 10;
        /// <summary>
        /// Upper bound on the results returned by the media search in GetMedia.
        /// </summary>
        private const int c_nMaxResourceImageSearchResults = 20;

        #endregion

        #region Methods

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "dtrGuideKey", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "collReferences", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        public static IEnumerable<RichTextElement> GetAllInfo(string strId, string strLabel, DataTypeReference dtrGuideKey, ReadOnlyCollection<DataTypeReference> collReferences, IWorkState state)
        {
            // Each opening element is matched by a later RichTextEndElement: the one after the
            // label closes the reference link, and the last one closes this paragraph.
            yield return new RichTextParagraph();

            yield return new RichTextReference { IsLink = true, Reference = CommonDataTypes.BibleKnowledgebase.CreateReference(strId) };
            yield return new RichTextRun { Text = strLabel, FontBold = true };
            yield return new RichTextEndElement();

            // References that cannot convert to Bible references are dropped, then the rest are
            // sorted and merged. OrderByDescending on the bool puts intersecting references before
            // the others, and because LINQ ordering is stable, each group keeps its sorted order.
            // The result is materialized so Count and the indexer work.
            collReferences = collReferences.ConvertToOrOmit(CommonDataTypes.Bible).Sort().Merge().OrderByDescending(x => x.IntersectsWithConversion(dtrGuideKey)).ToList().AsReadOnly();
            if (collReferences.Count != 0)
            {
                yield return new RichTextRun { Text = " • " };

                // After conversion every reference is a Bible reference, so the first one's data
                // type supplies the formatting for the whole list.
                var dt = collReferences[0].DataType;
                // Unlike GetInfo, every reference is rendered with the Label style, with no limit.
                // ToList renders the whole list before the first element is yielded.
                foreach (var element in dt.CurrentCultureFormatInfo.RenderRichTextReferences(collReferences, DataTypeRenderStyle.Label).ToList().AsReadOnly())
                {
                    yield return element;
                }

                // Cancellation is checked only after the list is rendered; on cancel, enumeration
                // ends before the paragraph's closing end element.
                if (state.Canceled)
                {
                    yield break;
                }
            }

            yield return new RichTextEndElement();
        }

        /// <summary>
        /// Produces the same paragraph as GetAllInfo, but the reference list is cut at
        /// c_nMaxInitialReferences, and any remainder is offered through a more link.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "dtrGuideKey", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "collReferences", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        public static IEnumerable<RichTextElement> GetInfo(string strId, string strLabel, DataTypeReference dtrGuideKey, ReadOnlyCollection<DataTypeReference> collReferences, IWorkState state)
        {
            yield return new RichTextParagraph();

            yield return new RichTextReference { IsLink = true, Reference = CommonDataTypes.BibleKnowledgebase.CreateReference(strId) };
            yield return new RichTextRun { Text = strLabel, FontBold = true };
            yield return new RichTextEndElement();

            collReferences = collReferences.ConvertToOrOmit(CommonDataTypes.Bible).Sort().Merge().OrderByDescending(x => x.IntersectsWithConversion(dtrGuideKey)).ToList().AsReadOnly();
            if (collReferences.Count != 0)
            {
                yield return new RichTextRun { Text = " • " };

                var dt = collReferences[0].DataType;
                foreach (var element in dt.CurrentCultureFormatInfo.RenderRichTextReferences(collReferences.Take(c_nMaxInitialReferences), DataTypeRenderStyle.Label).ToList().AsReadOnly())
                {
                    yield return element;
                }

                if (state.Canceled)
                {
                    yield break;
                }

                // With 13 references, the first 10 were rendered above; the 3 skipped here are
                // rendered in the Short style, and collReferences[9], the last reference shown, is
                // passed as the preceding reference.
                if (collReferences.Count > c_nMaxInitialReferences)
                {
                    var moreElements = dt.CurrentCultureFormatInfo.RenderRichTextReferences(collReferences.Skip(c_nMaxInitialReferences), DataTypeRenderStyle.Short, collReferences[c_nMaxInitialReferences - 1]).ToList().AsReadOnly();
                    var moreSeparator = new RichTextRun { Text = dt.CurrentCultureFormatInfo.MultiRenderDelimiter };
                    // The delimiter run goes first so the hidden references read as a continuation
                    // of the visible list when expanded.
                    var moreCollAdditional = EnumerableUtility.Enumerate<RichTextElement>(moreSeparator).Concat(moreElements).ToList().AsReadOnly();
                    foreach (var moreElement in GetMoreLinkRichText(moreCollAdditional))
                    {
                        yield return moreElement;
                    }
                }
            }

            yield return new RichTextEndElement();
        }

        /// <summary>
        /// Wraps the hidden elements in a RichTextMoreLink, then yields an ellipsis run and an end
        /// element.
        /// </summary>
        private static IEnumerable<RichTextElement> GetMoreLinkRichText(ReadOnlyCollection<RichTextElement> collAdditional)
        {
            yield return new RichTextMoreLink { RichText = collAdditional };
            yield return new RichTextRun { Text = " …" };
            yield return new RichTextEndElement();
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Refactoring this will not make it less complicated.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "collPassageReferences", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "queryCommand", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "mediaConstraint", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        public static ReadOnlyCollection<MediaReferenceInfo> GetMedia(Query query, ResourceManager resourceManager, LibraryCatalog catalog, LibraryIndex index, IList<string> listPassagePeopleIds, IList<string> listPassagePlaceIds, IList<string> listPassageThingIds, DataTypeReference referencePassage, bool bKnowIntersectsPassage, IWorkState state)
        {
            // Predicate the ranking uses to test whether a media item's references touch the
            // passage.
            Func<IEnumerable<DataTypeReference>, bool> fnIntersectsPassage;
            // When the caller already knows that the media intersect the passage, the predicate
            // returns true without checking referencePassage.
            if (bKnowIntersectsPassage)
            {
                fnIntersectsPassage = collMediaReferences => true;
            }
            else
            {
                fnIntersectsPassage = collMediaReferences => collMediaReferences.HasIntersectingReference(referencePassage);
            }

            // The search calls this ranking callback with each candidate's metadata and resource
            // type; the rank combines the passage ids, the intersection predicate and the work
            // state.
            var media = MediaSearchingUtility.GetMedia(query, resourceManager, catalog, index, (metadata, strResourceType) => metadata.GetResourceImageRank(strResourceType, listPassagePeopleIds, listPassagePlaceIds, listPassageThingIds, fnIntersectsPassage, state), c_nMaxResourceImageSearchResults, state);

            return media;
        }

        /// <summary>
        /// Returns null when the resource cannot be opened, no thumbnail is found, the work is
        /// canceled, or any exception is thrown. The catch-all lets one failing reference leave the
        /// rest of the section working.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We want this section to continue working if a single resource reference fails.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "resourceManager", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "info", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "constraint", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        public static ResourceImageMedia GetResourceMediaThumbnailItem(System.Windows.Threading.Dispatcher dispatcher, ResourceManager resourceManager, MediaReferenceInfo info, BitmapSizeConstraint constraint, IWorkState state)
        {
            ResourceImageMedia res = null;
            try
            {
                // If info.Reference is not a ResourceMediaReference, this cast throws, and the
                // catch below makes the method return null.
                var referenceResourceMedia = (ResourceMediaReference)info.Reference;
                var resource = resourceManager.OpenResource(referenceResourceMedia.ResourceId);
                if (resource != null)
                {
                    // Metadata is optional; IfNotNull guards both the thumbnail name and the size
                    // against it being null.
                    var strThumbnailName = info.Metadata.IfNotNull(x => x.ThumbnailName);
                    var sizeScaledSource = info.Metadata.IfNotNull(x => x.GetSizeOrDefault());

                    var source = MediaResourceUtility.GetBestThumbnail(dispatcher, resource, strThumbnailName, referenceResourceMedia.MediaPath, sizeScaledSource, constraint, state);
                    // Cancellation is checked right after the thumbnail lookup, before any title
                    // work is done.
                    if (state.Canceled)
                    {
                        return null;
                    }

                    if (source != null)
                    {
                        var richText = MediaResourceUtility.GetBestTitle(resource, referenceResourceMedia, info.Metadata);
                        // The title is the plain text of the best title, falling back to the media
                        // path when conversion yields null, then trimmed; if GetBestTitle returns
                        // null, the title stays null.
                        var strTitle = richText.IfNotNull(x => RichTextToPlainText.Convert(x) ?? referenceResourceMedia.MediaPath).IfNotNull(x => x.Trim());

                        res = new ResourceImageMedia(strTitle, source);
                    }
                }
            }
            catch (Exception)
            {
            }

            return res;
        }

        /// <summary>
        /// Expects the list to be sorted best first already and simply takes its head; an empty
        /// list gives null.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "listSortedInfos", Justification = "The caller is expected to supply a value for this parameter based on their circumstances.")]
        public static MediaReferenceInfo GetBestMediaItem(List<MediaReferenceInfo> listSortedInfos)
        {
            return listSortedInfos.FirstOrDefault();
        }
        #endregion
    }
}
