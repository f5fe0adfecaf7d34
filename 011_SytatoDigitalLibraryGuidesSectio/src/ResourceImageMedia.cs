/*
 * Media item of type ResourceMedia made from a title and a bitmap, passing both straight to the
 * base class.
 */
using System.Windows.Media.Imaging;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    public sealed class ResourceImageMedia : MediaItem
    {
        #region Constructors

        public ResourceImageMedia(
            string          strTitle,
            BitmapSource    image
            )
            : base(
            MediaItemType.ResourceMedia,
            strTitle,
            image)
        {
            
        }

        #endregion
    }
}
