using System.Collections.ObjectModel;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// One place of the section: the place, its media, and the information loaded for it.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class BiblicalPlaceModel : BiblicalItemModel<Place, BiblicalPlaceMediaItemModel>
	{
		public BiblicalPlaceModel(Place place, ReadOnlyCollection<BiblicalPlaceMediaItemModel> collMedia)
			: base(place, collMedia)
		{
		}

		public Place Place
		{
			get { return Item; }
		}
	}
}
