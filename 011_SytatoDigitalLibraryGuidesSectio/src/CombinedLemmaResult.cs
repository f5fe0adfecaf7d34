/*
 * Holds a fixed list of lemmas together with a list of data-type references that is kept sorted by
 * the references' own CompareTo. The constructor copies the lemmas and feeds the starting
 * references through AddReferences, so both paths share one insertion rule. Later calls add to the
 * same sorted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DataTypes.Specific;
using Sytato.Utility;
using Sytato.DataTypes;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    public sealed class CombinedLemmaResult
    {
        /// <summary>
        /// Filled once from a copy of the constructor's sequence, so later changes to that sequence
        /// do not reach this collection.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<LemmaReference> m_collLemmas;
        private readonly List<DataTypeReference>                                           m_listReferences;

        #region Constructors

        public CombinedLemmaResult(
            IEnumerable<LemmaReference>     seqLemmas,
            IEnumerable<DataTypeReference>  seqReferences
            )
        {
            this.m_collLemmas     = seqLemmas.ToList().AsReadOnly();
            this.m_listReferences = new List<DataTypeReference>();
            this.AddReferences(seqReferences);
        }
        #endregion

        #region Public Properties
        public System.Collections.ObjectModel.ReadOnlyCollection<LemmaReference>   Lemmas      { get { return this.m_collLemmas; } }
        /// <summary>
        /// Wraps the live list, so references added after this read still show through the returned
        /// collection.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<DataTypeReference>References  { get { return this.m_listReferences.AsReadOnly(); } }

        #endregion

        #region Public Methods

        public void AddReferences(IEnumerable<DataTypeReference> seqReferences)
        {
            // Null entries are skipped. Each remaining reference goes in at the index the search
            // gives back, so the list stays in order one insert at a time. The search's return
            // value is ignored, so a duplicate is inserted next to its equal rather than dropped.
            foreach(DataTypeReference reference in seqReferences.WhereNotNull())
            {
                int nIndex;
                this.m_listReferences.BinarySearchForKey(reference, (left, right)=>left.CompareTo(right), out nIndex);
                this.m_listReferences.Insert(nIndex, reference);
            }
        }

        #endregion
    }
}
