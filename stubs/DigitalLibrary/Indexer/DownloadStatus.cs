// Stand-in for the desktop program (Sytato.DigitalLibrary): the state of a download job.
namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// The state of a download job.
	/// </summary>
	public enum DownloadStatus
	{
		Unknown,
		Queued,
		Transferring,
		Finished,
		Failed,
	}
}
