/*
 * A media item that adds a rich-text title and description to the base media item, and is always
 * typed as resource media. Both collections are stored as given. Their getters call VerifyAccess
 * before returning, so each read is subject to the base's access check.
 */
namespace Sytato.DigitalLibrary.Guides.Sections
{
    using System.Collections.ObjectModel;
    using Sytato.DigitalLibrary.Resources;
    using Sytato.RichText;
    using Sytato.Utility;

    [ObjectiveCVisible]
    public sealed class MusicMediaItemModel : MediaItemModel
    {
        private readonly ReadOnlyCollection<RichTextElement> m_listTitleRichText; 
        private readonly ReadOnlyCollection<RichTextElement> m_listDescriptionRichText;

        /// <summary>
        /// Internal, so only this assembly can create these items. The media type is fixed to
        /// ResourceMedia whatever the caller passes.
        /// </summary>
        internal MusicMediaItemModel(
            MediaReference reference, 
            double         fRank,
            ReadOnlyCollection<RichTextElement> listTitleRichText,
            ReadOnlyCollection<RichTextElement> listDescriptionRichText)
            :
            base (reference, fRank, MediaItemType.ResourceMedia)
        {
            m_listTitleRichText           = listTitleRichText;
            m_listDescriptionRichText     = listDescriptionRichText;
        }

        /// <summary>
        /// Returns whatever was passed in, including null, since the constructor checks nothing.
        /// </summary>
        public ReadOnlyCollection<RichTextElement> RichTextTitle
        {
            get
            {
                VerifyAccess();
                return m_listTitleRichText;
            }
        }

        public ReadOnlyCollection<RichTextElement> RichTextDescription
        {
            get
            {
                VerifyAccess();
                return m_listDescriptionRichText;
            }
        }
    }
}
