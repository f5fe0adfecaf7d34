using System.Diagnostics.CodeAnalysis;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[Sytato.Utility.ObjectiveCVisible]
	public enum MediaItemType
	{
        // ReSharper disable InconsistentNaming
        PeopleDiagram,
		PlacesMap,
		ResourceMedia
        // ReSharper restore InconsistentNaming
    }
}
