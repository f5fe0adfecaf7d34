// Stand-in for the desktop program (Sytato.DigitalLibrary.Utility): the services of one user that the indexer uses.
namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// The digital library services of one user.
	/// </summary>
	public partial interface IDigitalLibraryServices
	{
		ResourceManager ResourceManager { get; }
		LibraryCatalog LibraryCatalog { get; }
		KeyLinkManager KeyLinkManager { get; }
		ReverseInterlinearManager ReverseInterlinearManager { get; }
		LibraryIndex BibleIndex { get; }
		PersonalBookIndex PersonalBookIndex { get; }
		LibraryIndex LibraryIndex { get; }
		DownloadManager DownloadManager { get; }
		UpdateManager UpdateManager { get; }
	}
}
