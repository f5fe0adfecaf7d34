/*
 * Media item that fixes its type to the people-diagram kind and uses the given bitmap as its
 * image.
 */
using System.Windows.Media.Imaging;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public sealed class BiblicalPeopleDiagramMedia : MediaItem
	{
		public BiblicalPeopleDiagramMedia(string strTitle, BitmapSource diagram)
			: base(MediaItemType.PeopleDiagram, strTitle, diagram)
		{
		}
	}
}
