/*
 * Holds a lemma reference and a resource id, both set once in the constructor and exposed
 * read-only. Neither value is checked, so either may be null.
 */
namespace Sytato.DigitalLibrary.Guides.Sections
{
    using Sytato.DataTypes.Specific;
    using Sytato.DigitalLibrary.Resources.ClausalData;
    using Sytato.DigitalLibrary.Resources.Dictionaries;
	using Sytato.DigitalLibrary.Resources.DictionarySearchResults;
    using Sytato.DigitalLibrary.Resources.DocumentSearchResults;
    using Sytato.DigitalLibrary.Resources.LibraryForm;
    using Sytato.DigitalLibrary.Resources.SemanticFrames;
    using Sytato.DigitalLibrary.Resources.WordSearchResults;
    using Sytato.RichText;
    using Sytato.Utility;
    using Sytato.Utility.Windows;
    using Sytato.DigitalLibrary.Resources;
    using Sytato.DigitalLibrary;
    using Sytato.DigitalLibrary.Utility;

    public class DensityGraphModelLemmaSource
    {
        /// <summary>
        /// Kept as passed; there is no setter, so the pair cannot change after construction.
        /// </summary>
        private readonly LemmaReference m_lemma;
        /// <summary>
        /// Stored without any emptiness or null check.
        /// </summary>
        private readonly string m_strResourceId;

        public DensityGraphModelLemmaSource(LemmaReference lemma, string strResourceId)
		{
            m_lemma        = lemma;
            m_strResourceId = strResourceId;
		}

		public LemmaReference Lemma
		{
            get {
                return m_lemma;
            }
		}

        public string ResourceId
        {
            get
            {
                return m_strResourceId;
            }
        }
    }
}
