namespace Sytato.DigitalLibrary.Guides.Sections
{
    using Sytato.DigitalLibrary.Resources.LorvinixControlledVocabulary;
    using Sytato.DigitalLibrary.Resources.SemanticFrames;

    /// <summary>
    /// This class is a composite of an lcv concept and the number of mapped words in a resource.
    /// </summary>
    internal sealed class TopicsSectionLcvConcept 
    {
        /// <summary>
        /// The concept is fixed at construction. The count starts at 0 and is set by the caller as
        /// mapped words are tallied.
        /// </summary>
        private readonly Concept m_concept;
        private int              m_nCount;

        public TopicsSectionLcvConcept(Concept concept)
        {
            m_concept = concept;
            m_nCount  = 0;
        }

        public int Count
        {
            get
            {
                return m_nCount;
            }

            set
            {
                m_nCount = value;
            }
        }

        public Concept Concept
        {
            get
            {
                return m_concept;
            }
        }
    }
}
