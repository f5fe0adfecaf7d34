namespace Sytato.DigitalLibrary.Guides.Sections.Properties
{
	/// <summary>
	/// The older name of this assembly's string resources (see OurResources); three files alias it and use nothing
	/// of it.
	/// </summary>
	internal static class Resources
	{
	}
}

namespace Sytato.DigitalLibrary.Guides.Properties
{
	// Imported by GrammaticalRelationshipsDisplayOption.cs; holds nothing.
}

namespace Sytato.DigitalLibrary.Guides.Sections.Controls
{
	// Imported by several sections for their views, which are not part of this folder; holds nothing.
}

namespace Sytato.DigitalLibrary.Guides.Common
{
	// Imported by GrammaticalRelationshipsSection.Models.cs; holds nothing.
}

namespace Sytato.DigitalLibrary.Guides.ParallelPassages
{
	// Imported by the parallel passages files; holds nothing.
}
