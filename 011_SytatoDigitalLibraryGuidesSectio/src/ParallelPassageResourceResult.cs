/*
 * Groups the section results for one resource and shows at most the first three until the client
 * asks for the rest. The constructor keeps the full list and fills a live observable list with the
 * first three items; clients bind to a read-only wrapper over that list. ShowMore appends the
 * remaining items to the live list once and raises a change for CanShowMore. Every property getter
 * calls VerifyAccess, so callers must use the instance on the thread it is tied to.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>
    /// Encapsulates a list of <see cref="ParallelPassageSectionResult"/>s which
    /// all belong to a single resource.
    /// </summary>
    [Sytato.Utility.ObjectiveCVisible]
    public sealed class ParallelPassageResourceResult: NotifyPropertyChangedThreadAffinedBase
    {
        /// <summary>
        /// The number of results visible before ShowMore is called; with 5 results, items 0–2 are
        /// shown and items 3–4 wait for ShowMore.
        /// </summary>
        private const int c_nMaxInitialResults = 3;

        /// <summary>
        /// Property-name strings passed to RaisePropertyChanged, so notifications name the
        /// properties without literal strings.
        /// </summary>
        public static readonly string CanShowMoreProperty = ExpressionUtility.GetPropertyName((ParallelPassageResourceResult x) => x.CanShowMore);
        public static readonly string ParallelPassageSectionResultsProperty = ExpressionUtility.GetPropertyName((ParallelPassageResourceResult x) => x.ParallelPassageSectionResults);

        public ParallelPassageResourceResult(string strResourceId, string strResourceTitle, ReadOnlyCollection<ParallelPassageSectionResult> listResults)
        {
            m_strResourceId = strResourceId;
            m_strResourceTitle = strResourceTitle;
            m_listAllParallelPassageSectionResults = listResults;
            // The visible list starts as a copy of the first three items; a list of two starts
            // with both, and an empty list starts empty.
            m_listParallelPassageSectionResults = new ObservableCollection<ParallelPassageSectionResult>(m_bShowingAll ? listResults : listResults.Take(c_nMaxInitialResults));
            // The wrapper shares the live list, so items added by ShowMore appear through
            // ParallelPassageSectionResults without replacing the collection.
            m_listParallelPassageSectionResultsReadOnly = new ReadOnlyObservableCollection<ParallelPassageSectionResult>(m_listParallelPassageSectionResults);
        }

        public string ResourceId
        {
            get
            {
                VerifyAccess();
                return m_strResourceId;
            }
        }

        public string ResourceTitle
        {
            get
            {
                VerifyAccess();
                return m_strResourceTitle;
            } 
        }

        /// <summary>
        /// Returns true if the client should show a "show more" option for this instance
        /// of ParallelPassageResourceResult.
        /// </summary>
        public bool CanShowMore
        {
            get
            {
                VerifyAccess();
                // This is true only before expansion and only when more than three results exist;
                // exactly three gives false, because nothing is hidden.
                return !m_bShowingAll && m_listAllParallelPassageSectionResults.Count > c_nMaxInitialResults;
            }
        }

        /// <summary>
        /// Causes the <see cref="ParallelPassageResourceResult"/> to show all values in the
        /// <see cref="AllParallelPassageSectionResults"/> instead of only the first elements in
        /// the <see cref="AllParallelPassageSectionResults"/>.
        /// </summary>
        public void ShowMore()
        {
            // The guard makes repeat calls do nothing, so the hidden items are never appended
            // twice.
            if (CanShowMore)
            {
                // This appends everything after the first three, in original order, to the list
                // already shown.
                m_listParallelPassageSectionResults.AddRange(m_listAllParallelPassageSectionResults.Skip(c_nMaxInitialResults));
                m_bShowingAll = true;
                // CanShowMore is now false; the collection instance stays the same, so its own
                // change events cover the new items.
                RaisePropertyChanged(CanShowMoreProperty);
            }
        }

        public ReadOnlyCollection<ParallelPassageSectionResult> AllParallelPassageSectionResults
        {
            get
            {
                VerifyAccess();
                return m_listAllParallelPassageSectionResults;
            }
        }

        public ReadOnlyObservableCollection<ParallelPassageSectionResult> ParallelPassageSectionResults
        {
            get
            {
                VerifyAccess();
                return m_listParallelPassageSectionResultsReadOnly;
            }
        }

        private readonly string m_strResourceId;
        private readonly string m_strResourceTitle;

        private readonly ReadOnlyCollection<ParallelPassageSectionResult> m_listAllParallelPassageSectionResults;
        private readonly ObservableCollection<ParallelPassageSectionResult> m_listParallelPassageSectionResults;
        private readonly ReadOnlyObservableCollection<ParallelPassageSectionResult> m_listParallelPassageSectionResultsReadOnly;

        /// <summary>
        /// This starts false and is set to true only by ShowMore.
        /// </summary>
        private bool m_bShowingAll;
    }
}
