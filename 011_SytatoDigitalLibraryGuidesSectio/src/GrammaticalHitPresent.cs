/*
 * Bundles the data needed to show one grammatical search hit: a reverse interlinear reference, the
 * original and translated text as rich-text runs, a visualization resource id, and the flow
 * direction and script of the original text. Every value is set once in the constructor and read
 * back through get-only properties, so an instance does not change after it is built. The two text
 * sequences are copied into read-only lists at construction. Items can therefore be handed between
 * threads without the receiver seeing later edits to the source sequences.
 */
using System.Collections.Generic;
using System.Linq;

using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Windows;


namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>
    /// The grammatical results enumerator runs on a background
    /// thread returning us these bundles.
    /// </summary>
    [ObjectiveCVisible]
    public sealed class GrammaticalHitPresent : GrammaticalHitModel
    {
        #region Fields
        /// <summary>
        /// Snapshot of the original-language text runs; ToList runs the incoming sequence once,
        /// here, rather than each time it is read.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<RichTextElement> m_collRichTextOriginal;
        /// <summary>
        /// Snapshot of the translated text runs, built the same way as the original-text snapshot.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<RichTextElement> m_collRichTextTranslated;
        private readonly string                                                             m_strVisualizationResourceId;
        private readonly ReverseInterlinearReference                                        m_reference;
        /// <summary>
        /// Applies to the original text only. The translated runs carry no direction or script of
        /// their own in this type.
        /// </summary>
        private readonly System.Windows.FlowDirection                                       m_flowDirection;
        private readonly Sytato.Globalization.TextScript                                   m_textScript;
        #endregion

        #region Constructors

        /// <summary>
        /// Stores the reference, id, direction and script as given, with no null checks. Each text
        /// sequence is enumerated in full before the constructor returns.
        /// </summary>
        public GrammaticalHitPresent(
            ReverseInterlinearReference         reference,
            IEnumerable<RichTextElement>        seqRichTextOriginal,
            IEnumerable<RichTextElement>        seqRichTextTranslated,
            string                              strVisualizationResourceId,
            System.Windows.FlowDirection        flowDirection,
            Sytato.Globalization.TextScript   textScript
            )
        {
            this.m_reference                    = reference;
            this.m_collRichTextOriginal         = seqRichTextOriginal.ToList().AsReadOnly();
            this.m_collRichTextTranslated       = seqRichTextTranslated.ToList().AsReadOnly();
            this.m_strVisualizationResourceId   = strVisualizationResourceId;
            this.m_flowDirection                = flowDirection;
            this.m_textScript                   = textScript;
        }
        #endregion

        #region Public Properties

        public ReverseInterlinearReference                          Reference                   { get { return this.m_reference; } }
        public System.Collections.ObjectModel.ReadOnlyCollection<RichTextElement>
                                                                    OriginalText                { get { return this.m_collRichTextOriginal; } }
        public System.Collections.ObjectModel.ReadOnlyCollection<RichTextElement>
                                                                    TranslatedText              { get { return this.m_collRichTextTranslated; } }
        public string                                               VisualizationResourceId     { get { return this.m_strVisualizationResourceId; } }
        public System.Windows.FlowDirection                         OriginalTextFlowDirection   { get { return this.m_flowDirection; } }
        public Sytato.Globalization.TextScript                    OriginalTextScript          { get { return this.m_textScript; } }

        #endregion
    }
}
