// Stand-in for the desktop program (Sytato.DigitalLibrary): how far a download job has got.
namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// How far a download job has got.
	/// </summary>
	public sealed class DownloadProgress
	{
		/// <summary>
		/// Creates the progress.
		/// </summary>
		public DownloadProgress(long? downloadedBytes)
		{
			DownloadedBytes = downloadedBytes;
		}

		/// <summary>
		/// The bytes downloaded so far, if known.
		/// </summary>
		public long? DownloadedBytes { get; }
	}
}
