/*
 * Pairs a Bible reference with its rich text as an immutable property-change object. Both values
 * are set once in the constructor, and the getters perform no access check.
 */
namespace Sytato.DigitalLibrary.Guides.Sections
{
    using System.Collections.ObjectModel;
    using Sytato.DataTypes.Bible;
    using Sytato.RichText;
    using Sytato.Utility;
    using Sytato.Utility.Windows;

    [ObjectiveCVisible]
    public class ReferenceHit : NotifyPropertyChangedImmutableBase
    {
        private readonly BibleReference        m_reference;
        private readonly ReadOnlyCollection<RichTextElement> m_listRichText;

        /// <summary>
        /// The collection reference is stored, not copied, so RichText exposes the same collection
        /// the caller built.
        /// </summary>
        public ReferenceHit(BibleReference reference, ReadOnlyCollection<RichTextElement> seqRichText)
        {
            m_reference    = reference;
            m_listRichText = seqRichText;
        }

        public BibleReference Reference
        {
            get
            {
                return m_reference;
            }
        }

        public ReadOnlyCollection<RichTextElement> RichText
        {
            get
            {
                return m_listRichText;
            }
        }
    }
}
