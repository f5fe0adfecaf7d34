// Stand-in for the desktop program (Sytato.DigitalLibrary): what an offered update brings.
namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// What an offered update brings.
	/// </summary>
	public enum DownloadableUpdateType
	{
		Application,
		ResourceNew,
		ResourceExisting,
		ResourceExistingPatch,
	}
}
