// Stand-in for the desktop program (Sytato.DigitalLibrary): the keylink tables are brought up to date from the
// library catalog (KeyLinks.txt in the user's folder: the lines of Catalog.txt).
using System.IO;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary
{
	public partial class KeyLinkManager
	{
		/// <summary>
		/// True if the keylink tables don't match the catalog.
		/// </summary>
		public bool NeedsUpdateFromLibraryCatalog()
		{
			return !HostFiles.SameLines(Catalog.CatalogPath, TablePath);
		}

		/// <summary>
		/// Builds the keylink tables from the catalog.
		/// </summary>
		public void UpdateFromLibraryCatalog(IPausableWorkState workState)
		{
			HostFiles.WriteLines(TablePath, HostFiles.ReadLines(Catalog.CatalogPath));
		}

		public LibraryCatalog Catalog { get; set; }

		private string TablePath
		{
			get { return Path.Combine(Catalog.UserFolder, "KeyLinks.txt"); }
		}
	}
}
