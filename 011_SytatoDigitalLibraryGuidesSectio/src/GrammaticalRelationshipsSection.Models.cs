/*
 * Presents one grammatically related word for display: its glosses are joined into a single gloss
 * string for the lemma base model, and it carries an expanded flag and a list of hit models. The
 * first time the flag changes, the owning section is asked to load hits for this model.
 */
using System.Collections.Generic;
using Sytato.DigitalLibrary.Guides.Common;
using Sytato.DigitalLibrary.Resources.Pronunciations;
using Sytato.DigitalLibrary.Resources.GrammaticalRelationships;
using Sytato.Utility;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.ViewModels.BookView;
using Sytato.Utility.Windows;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public sealed class GrammaticalRelatedWordModel : LemmaWordModelBase
    {
        private readonly GrammaticalRelationshipsSection m_section;
        private readonly GrammaticalRelatedWord m_word;

        /// <summary>
        /// Glosses are joined with "; ", so "run" and "go" become "run; go".
        /// </summary>
        public GrammaticalRelatedWordModel(GrammaticalRelationshipsSection section, GrammaticalRelatedWord word, IEnumerable<string> seqGlosses, Pronunciation pronunciation, ResourceManager resourceManager, TransliterationManager transliterationManager)
            : base(word.Lemma, StringUtility.Join(seqGlosses, "; "), pronunciation, transliterationManager, resourceManager)
        {
            m_section = section;
            m_word = word;
        }

        public int HitCount
        {
            // Counts the word's own hits, so the number is available before any hit models are
            // loaded.
            get { return m_word.Hits.Count; }
        }

        public GrammaticalRelatedWord Word
        {
            get { return m_word; }
        }

        public static readonly string HitsProperty = ExpressionUtility.GetPropertyName((GrammaticalRelatedWordModel x) => x.Hits);

        public ReadOnlyCollection<GrammaticalHitModel> Hits
        {
            get { VerifyAccess(); return m_listHits; }
            internal set { SetPropertyField(HitsProperty, value, ref m_listHits); }
        }
        private ReadOnlyCollection<GrammaticalHitModel> m_listHits;

        public static readonly string IsExpandedProperty = ExpressionUtility.GetPropertyName((GrammaticalRelatedWordModel x) => x.IsExpanded);

        public bool IsExpanded
        {
            get { VerifyAccess(); return m_bIsExpanded; }
            set
            {
                // Loading is attempted only when SetPropertyField reports a change and hits have
                // not yet been loaded.
                if (SetPropertyField(IsExpandedProperty, value, ref m_bIsExpanded)
                    && !m_bHitsLoaded)
                {
                    m_section.LoadHits(this);
                    // Set after LoadHits returns, so if LoadHits throws, a later change retries
                    // the load.
                    m_bHitsLoaded = true;
                }
            }
        }
        private bool m_bIsExpanded;
        private bool m_bHitsLoaded;
    }
}
