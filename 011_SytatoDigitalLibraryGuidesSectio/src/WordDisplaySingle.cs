/*
 * Carries one original-language word for display. The base class receives the text, language,
 * position, reverse interlinear reference, transliteration, content unit, expansion state and
 * notes. This class adds a word model, a usage summary hit model and a tag, all stored unchanged
 * and exposed read-only.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Sytato.DigitalLibrary.Utility;
using Sytato.Utility;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Documents;
using Sytato.RichText;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public sealed class WordDisplaySingle : WordDisplayBase
    {
        private readonly OriginalLanguageWordModel m_wordModel;
        private readonly UsageSummaryHitModel m_usageSummaryHitModel;
        private readonly string m_strTag;
        
        public WordDisplaySingle(string strText, LanguageName language, ResourcePosition resourcePosition, ReverseInterlinearReference reverseInterlinearReference, ReadOnlyCollection<RichTextElement> collTransliteration, RichTextContentUnitOld contentUnit, string strTag, OriginalLanguageWordModel wordModel, UsageSummaryHitModel usageSummaryHitModel, bool bIsExpanded, IEnumerable<RichTextElement> listNotes)
            : base(strText, language, resourcePosition, reverseInterlinearReference, collTransliteration, contentUnit, bIsExpanded, listNotes)

        {
            m_wordModel = wordModel;
            m_usageSummaryHitModel = usageSummaryHitModel;
            m_strTag = strTag;
        }

        public OriginalLanguageWordModel WordModel
        {
            get { return m_wordModel; }
        }

        /// <summary>
        /// Exposes the constructor's usageSummaryHitModel under the name
        /// ReverseInterlinearHitModel.
        /// </summary>
        public UsageSummaryHitModel ReverseInterlinearHitModel
        {
            get { return m_usageSummaryHitModel; }
        }

        /// <summary>
        /// Returns the constructor's strTag as given, so a null tag stays null.
        /// </summary>
        public override string Tag
        {
            get
            {
                return m_strTag;
            }
        }


    }
}
