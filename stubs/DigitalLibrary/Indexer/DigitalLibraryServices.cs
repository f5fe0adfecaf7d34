// Stand-in for the desktop program (Sytato.DigitalLibrary.Utility): the services of one user, over the files of the
// user's folder (see HostFiles).
using System;
using System.IO;
using Sytato.Utility.Net;

namespace Sytato.DigitalLibrary.Utility
{
	/// <summary>
	/// The digital library services of one user.
	/// </summary>
	public sealed partial class DigitalLibraryServices : IDigitalLibraryServices, IDisposable
	{
		/// <summary>
		/// Opens the services of the user.
		/// </summary>
		public static DigitalLibraryServices CreateForUser(User user)
		{
			return new DigitalLibraryServices(HostFiles.GetUserFolder(user.Id));
		}

		private DigitalLibraryServices(string userFolder)
		{
			Directory.CreateDirectory(userFolder);
			ResourceManager = new ResourceManager { UserFolder = userFolder };
			LibraryCatalog = new LibraryCatalog { UserFolder = userFolder };
			KeyLinkManager = new KeyLinkManager { Catalog = LibraryCatalog };
			ReverseInterlinearManager = new ReverseInterlinearManager { Catalog = LibraryCatalog };
			BibleIndex = new LibraryIndex { Name = "Bible", UserFolder = userFolder };
			LibraryIndex = new LibraryIndex { Name = "Library", UserFolder = userFolder };
			PersonalBookIndex = new PersonalBookIndex { Name = "PersonalBook", UserFolder = userFolder };
			DownloadManager = new DownloadManager();
			UpdateManager = new UpdateManager(userFolder);
			LicenseManager = new LicenseManager();
			LocalUserPreferences = new LocalUserPreferences(Path.Combine(userFolder, "Preferences"));
		}

		public ResourceManager ResourceManager { get; }
		public LibraryCatalog LibraryCatalog { get; }
		public KeyLinkManager KeyLinkManager { get; }
		public ReverseInterlinearManager ReverseInterlinearManager { get; }
		public LibraryIndex BibleIndex { get; }
		public PersonalBookIndex PersonalBookIndex { get; }
		public LibraryIndex LibraryIndex { get; }
		public DownloadManager DownloadManager { get; }
		public UpdateManager UpdateManager { get; }

		/// <summary>
		/// The user's licences (the stand-in holds none).
		/// </summary>
		public LicenseManager LicenseManager { get; }

		/// <summary>
		/// The user's preferences on this machine.
		/// </summary>
		public LocalUserPreferences LocalUserPreferences { get; }

		/// <summary>
		/// Sets the factory of the HTTP requests that downloads make.
		/// </summary>
		public void SetHttpWebRequestFactory(IHttpWebRequestFactory factory)
		{
			DownloadManager.RequestFactory = factory;
			UpdateManager.RequestFactory = factory;
		}

		public void Dispose()
		{
		}
	}
}
