using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary> Contains information about a concordance search. </summary>
    [Sytato.Utility.ObjectiveCVisible]
    public abstract class TranslationSectionConcordanceResultBase
        : NotifyPropertyChangedImmutableBase
    {
        /// <summary> Constructs an instance. </summary>
        protected TranslationSectionConcordanceResultBase(IEnumerable<ReferenceHit> seqReferenceHits, int nHitCount, int nTotalHitCount)
        {
            // A null sequence fails here rather than later; an empty one is allowed and gives an
            // empty, read-only hit list.
            if (seqReferenceHits == null) { throw new System.ArgumentNullException("seqReferenceHits"); }
            // The list is copied, so changes the caller makes to its own sequence after
            // construction do not reach this result.
            m_seqHits = seqReferenceHits.ToList().AsReadOnly();
            // The hit count is stored as passed; nothing here checks it against the number of hits
            // actually copied.
            m_nHitCount = nHitCount;
            // When this differs from the copied count, the hits are only a subset of the index
            // results, e.g. 50 listed out of 312 found.
            m_nTotalHitCount = nTotalHitCount;
        }

        /// <summary> The reference hits for this particular result. </summary>
        public ReadOnlyCollection<ReferenceHit> ReferenceHits { get { return m_seqHits; } }

        /// <summary> The number of hits listed in the <see cref="ReferenceHits"/>. </summary>
        public int HitCount { get { return m_nHitCount; } }

        /// <summary> The total number of hits found in the search index. </summary>
        /// <remarks> This value is equal to the <see cref="ReferenceHits"/>.Count if all hits are contained
        /// within <see cref="ReferenceHits"/>. If this property is not equal to <see cref="ReferenceHits"/>.Count, 
        /// the <see cref="ReferenceHits"/> are only a subset of all hits. </remarks>
        public int TotalHitCount { get { return m_nTotalHitCount; } }

        /// <summary> The read-only collection of <see cref="ReferenceHit"/> values. </summary>
        private readonly ReadOnlyCollection<ReferenceHit> m_seqHits;

        /// <summary> The number of <see cref="ReferenceHit"/>s in the <see cref="m_seqHits"/> collection. </summary>
        private readonly int m_nHitCount;

        /// <summary> The total number of hits for this result. </summary>
        private readonly int m_nTotalHitCount;
    }
}
