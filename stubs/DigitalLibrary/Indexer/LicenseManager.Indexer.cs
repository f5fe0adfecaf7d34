// Stand-in for the desktop program (Sytato.DigitalLibrary): the user's resource licences. The stand-in holds no
// licence, so everything that needs one is refused.
namespace Sytato.DigitalLibrary
{
	public partial class LicenseManager
	{
		/// <summary>
		/// True if a licence allows the resource file to be opened; the stand-in holds none.
		/// </summary>
		internal bool HasResourceLicense(string resourcePath)
		{
			return false;
		}
	}
}
