/*
 * A word display made up of a series of single word displays. It passes text, language, position,
 * reverse interlinear reference, transliteration, content unit and the expanded flag to the base.
 * It keeps the component words itself. It gives the base a new empty rich-text collection as its
 * final argument and reports that it accepts no notes.
 */
namespace Sytato.DigitalLibrary.Guides.Sections
{
    using System.Collections.ObjectModel;
    using Sytato.Utility;
    using Sytato.DigitalLibrary.Utility;
    using Sytato.RichText;

    [ObjectiveCVisible]
    public sealed class WordDisplaySeries : WordDisplayBase
    {
        private readonly ReadOnlyCollection<WordDisplaySingle> m_words;

        /// <summary>
        /// The base's last rich-text collection is always a fresh empty one here, so callers of
        /// this constructor cannot supply it.
        /// </summary>
        public WordDisplaySeries (string                            strText,
                                  LanguageName                      language,
                                  ResourcePosition                  resourcePosition,
                                  ReverseInterlinearReference       reverseInterlinearReference,
                                  ReadOnlyCollection<RichTextElement> collTransliteration,
                                  RichTextContentUnitOld            contentUnit,
                                  ReadOnlyCollection<WordDisplaySingle>  words,
                                  bool                              bIsExpanded)
            : base (strText,
                    language,
                    resourcePosition,
                    reverseInterlinearReference,
                    collTransliteration,
                    contentUnit,
                    bIsExpanded,
                    ListUtility.CreateReadOnlyCollection<RichTextElement>())
        {
            // Stored as given, with no null check, so WordDisplays returns exactly what was
            // passed, null included.
            m_words = words;
        }

        public ReadOnlyCollection<WordDisplaySingle> WordDisplays
        {
            get
            {
                return m_words;
            }
        }

        /// <summary>
        /// Always false, so notes cannot be attached to a series, whatever words it contains.
        /// </summary>
        public override bool AcceptsNotes
        {
            get
            {
                return false;
            }
        }
    }
}
