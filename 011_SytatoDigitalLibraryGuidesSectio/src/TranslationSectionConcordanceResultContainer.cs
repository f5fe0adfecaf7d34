/*
 * Pages through a concordance's reference hits for bound display, exposing them in blocks of
 * nMaxResults. The constructor takes the first block and sets CanContinue when more hits remain.
 * Each run of FindMoreBehavior appends the next block, raises a change for ReferenceHits and
 * recomputes CanContinue from the concordance's current hit count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.Utility;
using Sytato.Utility.Windows;
using LocalResources = Sytato.DigitalLibrary.Guides.Sections.Properties.Resources;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public class TranslationSectionConcordanceResultContainer : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Property names are taken from expressions, so the change notifications carry names that
        /// match the properties.
        /// </summary>
        public static readonly string ReferenceHitsProperty = ExpressionUtility.GetPropertyName((TranslationSectionConcordanceResultContainer x) => x.ReferenceHits);
        public static readonly string CanContinueProperty = ExpressionUtility.GetPropertyName((TranslationSectionConcordanceResultContainer x) => x.CanContinue);

        private readonly int m_nMaxResults;
        private readonly TranslationSectionConcordanceResultBase m_concordance;
        private readonly List<ReferenceHit> m_listHits;

        private bool m_bCanContinue;
        
        public TranslationSectionConcordanceResultContainer(TranslationSectionConcordanceResultBase concordance, int nMaxResults)
        {            
            m_concordance = concordance;
            m_nMaxResults = nMaxResults;

            m_listHits = new List<ReferenceHit>(concordance.ReferenceHits.Take(nMaxResults));
            // With 25 hits and a block of 10, the first 10 are shown and CanContinue starts as
            // true.
            m_bCanContinue = concordance.ReferenceHits.Count > nMaxResults;            
        }

        public TranslationSectionConcordanceResultBase Concordance { get { return m_concordance; } }

        /// <summary>
        /// AsReadOnly wraps the live list, so a held reference also sees later appends.
        /// </summary>
        public ReadOnlyCollection<ReferenceHit> ReferenceHits { get { return m_listHits.AsReadOnly(); } }

        public bool CanContinue
        {
            get { return m_bCanContinue; }
            set { SetPropertyField(CanContinueProperty, value, ref m_bCanContinue); }
        }

        public IBehavior FindMoreBehavior
        {
            get
            {
                return new Behavior(() =>
                {
                    // Skipping by the number already shown picks up where the last block ended:
                    // with 25 hits and a block of 10, the list grows from 10 to 20, then to 25.
                    m_listHits.AddRange(m_concordance.ReferenceHits.Skip(m_listHits.Count).Take(m_nMaxResults));
                    RaisePropertyChanged(ReferenceHitsProperty);

                    // When the list reaches all 25 of 25 hits, CanContinue becomes false.
                    CanContinue = m_listHits.Count != m_concordance.ReferenceHits.Count;
                });
            }
        }
    }
}
