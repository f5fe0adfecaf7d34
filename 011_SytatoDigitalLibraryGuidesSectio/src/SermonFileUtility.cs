/*
 * Collects the headwords of sermon-indexing milestones that cover a Bible reference, searched
 * within either the sermon resources or the illustration resources of the sermon file. Both public
 * methods gather resource IDs from ResourceLists and hand them to GetTopicsCore. That method runs
 * a reference query over the personal book index, limited to those IDs. It opens each resource
 * with hits and maps each hit to its display article. From each article it walks back through
 * earlier articles until it finds one that has a sermon-indexing milestone, and adds that
 * milestone's headwords to a case-insensitive set. The IWorkState value is checked while
 * iterating, so a cancelled state cuts the work short and returns the headwords found so far.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Searching;
using Sytato.DigitalLibrary.Utility;
using Sytato.Globalization;
using Sytato.SearchEngine;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary> A utility class for interacting with accessible sermon files. </summary> 
    internal static class SermonFileUtility
    {
        /// <summary> Returns a collection of sermon topics within some particular reference. </summary>
        public static ReadOnlyCollection<string> GetSermonTopics(BibleReference reference,
                                                                 PersonalBookIndex personalBookIndex,
                                                                 ResourceManager resourceManager,
                                                                 ResourceLists resourceLists,
                                                                 IWorkState state)
        {
            // Only the resource IDs are used, so no extra resource fields are requested.
            ReadOnlyCollection<string> resourceIds = resourceLists
                                                        .GetSermonFileSermons(ResourceFieldSet.None)
                                                        .Select(x => x.ResourceId)
                                                        .ToList()
                                                        .AsReadOnly();
            return GetTopicsCore(reference, personalBookIndex, resourceManager, resourceIds, state);
        }

        /// <summary> Returns a collection of illustration topics within some particular reference. </summary>
        public static ReadOnlyCollection<string> GetIllustrationTopics(BibleReference reference,
                                                                       PersonalBookIndex personalBookIndex,
                                                                       ResourceManager resourceManager,
                                                                       ResourceLists resourceLists,
                                                                       IWorkState state)
        {
            // This is the same as the sermon path, except that the IDs come from the illustration
            // list of the sermon file.
            ReadOnlyCollection<string> resourceIds = resourceLists
                                                        .GetSermonFileIllustrations(ResourceFieldSet.None)
                                                        .Select(x => x.ResourceId)
                                                        .ToList()
                                                        .AsReadOnly();
            return GetTopicsCore(reference, personalBookIndex, resourceManager, resourceIds, state);
        }

        /// <summary> Returns the set of titles found in the passed in reference within the resources listed in resourceIds. </summary>
        private static ReadOnlyCollection<string> GetTopicsCore(BibleReference reference,
                                                                PersonalBookIndex personalBookIndex,
                                                                ResourceManager resourceManager,
                                                                ReadOnlyCollection<string> resourceIds,
                                                                IWorkState state)
        {
            // Case-insensitive deduplication: "Grace" from one resource and "grace" from another
            // give one entry, spelled as whichever was added first.
            HashSet<string> headwords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            //bible reference query
            QueryNode queryNode = new TermQueryNode(QueryTerm.CreateForConvertedReferences(reference, DataTypeReferenceMatch.ContainedOrOverlapping));
            // This limits the search to the given resource IDs; an empty ID list gives a query
            // range with no resources.
            QueryRange queryRange = new QueryRange(new ResourceListResourceRange(resourceIds));
            Query query = new Query("", queryNode, queryRange);

            IHitsByResourceSearcher hitSearcher = new HitsByResourceLibrarySearcher(personalBookIndex,
                                                                                    System.Collections.Generic.Comparer<string>.Default,
                                                                                    query);

            //unused summary
            SearchResultSummary searchResultSummary;

            // Passing 0 and int.MaxValue asks for every hit, and the summary output is discarded.
            HitsByResourceResults searchResult = hitSearcher.GetResults(state,
                                                                        0,
                                                                        int.MaxValue,
                                                                        out searchResultSummary);

            foreach (ResourceHitsSearchResult resourceHitsResult in searchResult.Resources.UntilCanceled(state))
            {
                // The hits and articles sequences are lazy, and the converter captures resource,
                // so they must be enumerated inside this using block, before the scope is
                // disposed.
                using (Scope scope = resourceManager.OpenResource(resourceHitsResult.ResourceId, out Resource resource))
                {
                    // Resources that cannot be opened are skipped, and the remaining resources are
                    // still searched.
                    if (resource == null) { continue; }

                    IEnumerable<ResourceHitSearchResult> hits = resourceHitsResult.Hits.UntilCanceled(state);
                    Func<ResourceHitSearchResult, ResourceDisplayArticle> converter = x => resource.CreatePositionFromIndexedOffset(x.Offset).DisplayArticle;

                    //we only want distinct display articles so we don't try adding milestone info to the same article multiple times
                    IEnumerable<ResourceDisplayArticle> articles = hits.Select(converter).Distinct();
                    // Distinct removes repeated articles, so several hits in one article lead to
                    // only one walk back.
                    foreach (ResourceDisplayArticle article in articles)
                    {
                        //find the first sermon indexing milestone up the display stack on or before the hit
                        ResourceDisplayArticle currentArticle = article;
                        // The walk stops at the first article of the resource, where
                        // PreviousArticle is null, or when the work is cancelled; in either case
                        // no headwords are added for that hit.
                        while (currentArticle != null && !state.Canceled)
                        {
                            IEnumerable<ResourceMilestoneIndex> milestoneIndicies = resource.MilestoneIndexes.Where(x => x.Kind == ResourceMilestoneKind.SermonIndexingField);
                            IEnumerable<ResourceMilestoneRange> milestones = milestoneIndicies.Select(x => x.GetMilestonesInDisplayArticle(currentArticle)).WhereNotNull();
                            // This takes the headwords of the first sermon-indexing milestone
                            // found in currentArticle, or null if there is none. For example, a
                            // hit in article C with no milestone moves on to B, and if B's
                            // milestone has {"Faith", "Hope"}, both are added and the walk stops.
                            ReadOnlyCollection<string> firstMilestone = milestones.Select(x => x.Headwords).FirstOrDefault();

                            //stop going up the stack
                            if (firstMilestone != null)
                            {
                                headwords.AddRange(firstMilestone);
                                break;
                            }

                            //up the display stack
                            currentArticle = currentArticle.PreviousArticle;
                        }
                    }
                }
            }


            // The set is copied into a read-only list; its order follows HashSet enumeration, not
            // the order of the search results.
            return headwords.ToList().AsReadOnly();
        }
    }
}
