// Stand-in for the desktop program (Sytato.DigitalLibrary): the library catalog is brought up to date from the
// discovered resources (Catalog.txt in the user's folder: the lines of Discovered.txt).
using System.IO;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary
{
	public partial class LibraryCatalog
	{
		/// <summary>
		/// True if the catalog doesn't list the resources discovered last.
		/// </summary>
		public bool NeedsUpdateFromResourceManager(ResourceManager resourceManager)
		{
			return !HostFiles.SameLines(resourceManager.DiscoveredPath, CatalogPath);
		}

		/// <summary>
		/// Lists the resources discovered last.
		/// </summary>
		public void UpdateFromResourceManager(ResourceManager resourceManager, IPausableWorkState workState)
		{
			HostFiles.WriteLines(CatalogPath, HostFiles.ReadLines(resourceManager.DiscoveredPath));
		}

		internal string CatalogPath
		{
			get { return Path.Combine(UserFolder, "Catalog.txt"); }
		}

		internal string UserFolder { get; set; }
	}
}
