using System.Collections.ObjectModel;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// One thing of the section: the thing, its media, and the information loaded for it.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class BiblicalThingModel : BiblicalItemModel<Realia, BiblicalThingMediaItemModel>
	{
		public BiblicalThingModel(Realia thing, ReadOnlyCollection<BiblicalThingMediaItemModel> collMedia)
			: base(thing, collMedia)
		{
		}

		public Realia Realia
		{
			get { return Item; }
		}
	}
}
