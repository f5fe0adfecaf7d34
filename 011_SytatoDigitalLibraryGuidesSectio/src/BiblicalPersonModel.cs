using System.Collections.ObjectModel;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// One person of the section: the person, its media, and the information loaded for it.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class BiblicalPersonModel : BiblicalItemModel<Person, BiblicalPersonMediaItemModel>
	{
		public BiblicalPersonModel(Person person, ReadOnlyCollection<BiblicalPersonMediaItemModel> collMedia)
			: base(person, collMedia)
		{
		}

		public Person Person
		{
			get { return Item; }
		}
	}
}
