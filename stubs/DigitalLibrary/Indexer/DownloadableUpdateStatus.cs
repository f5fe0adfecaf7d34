// Stand-in for the desktop program (Sytato.DigitalLibrary): the state of an offered update.
namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// The state of an offered update.
	/// </summary>
	public enum DownloadableUpdateStatus
	{
		Available,
		Queued,
		Downloading,
		WaitingToInstall,
		Installed,
		Superseded,
		Failed,
	}
}
