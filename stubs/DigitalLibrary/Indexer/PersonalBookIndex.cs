// Stand-in for the desktop program (Sytato.DigitalLibrary): the index of the user's personal books.
namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// The index of the user's personal books.
	/// </summary>
	public partial class PersonalBookIndex : LibraryIndex
	{
	}
}
