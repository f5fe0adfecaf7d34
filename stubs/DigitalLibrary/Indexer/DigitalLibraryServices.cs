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

		/// <summary>
		/// The user's resources.
		/// </summary>
		public ResourceManager ResourceManager { get; }

		/// <summary>
		/// The catalog of the user's resources.
		/// </summary>
		public LibraryCatalog LibraryCatalog { get; }

		/// <summary>
		/// The keylink tables.
		/// </summary>
		public KeyLinkManager KeyLinkManager { get; }

		/// <summary>
		/// The reverse interlinear tables.
		/// </summary>
		public ReverseInterlinearManager ReverseInterlinearManager { get; }

		/// <summary>
		/// The index of the Bibles.
		/// </summary>
		public LibraryIndex BibleIndex { get; }

		/// <summary>
		/// The index of the personal books.
		/// </summary>
		public PersonalBookIndex PersonalBookIndex { get; }

		/// <summary>
		/// The index of the library.
		/// </summary>
		public LibraryIndex LibraryIndex { get; }

		/// <summary>
		/// The download jobs.
		/// </summary>
		public DownloadManager DownloadManager { get; }

		/// <summary>
		/// The updates offered to the user.
		/// </summary>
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
