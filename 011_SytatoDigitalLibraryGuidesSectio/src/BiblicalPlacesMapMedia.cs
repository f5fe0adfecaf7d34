/*
 * Wraps a map bitmap and its title as a media item of the places-map type.
 */
using System.Windows.Media.Imaging;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    public sealed class BiblicalPlacesMapMedia : MediaItem
    {
        public BiblicalPlacesMapMedia(string strTitle, BitmapSource map) : base(MediaItemType.PlacesMap, strTitle, map)
        {
        }
    }
}
