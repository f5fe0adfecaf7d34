// Stand-in for the desktop program (Sytato.DigitalLibrary): the download progress that the indexer shares with the
// desktop program, kept in a plain text file at the given path ("text|step|steps|doneBytes|totalBytes").
using System;
using System.Globalization;
using System.IO;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// Shares the download progress with other processes.
	/// </summary>
	public sealed class DownloadProgressManager : IDisposable
	{
		/// <summary>
		/// Opens the progress file.
		/// </summary>
		public DownloadProgressManager(string path)
		{
			m_path = path;
		}

		/// <summary>
		/// Starts a progress record.
		/// </summary>
		public void CreateProgress(string text, int steps, long totalBytes)
		{
			SetProgress(text, 0, steps, 0, totalBytes);
		}

		/// <summary>
		/// Sets the progress.
		/// </summary>
		public void SetProgress(string text, int step, int steps, long doneBytes, long totalBytes)
		{
			File.WriteAllText(m_path, string.Join("|", text, step.ToString(CultureInfo.InvariantCulture), steps.ToString(CultureInfo.InvariantCulture),
				doneBytes.ToString(CultureInfo.InvariantCulture), totalBytes.ToString(CultureInfo.InvariantCulture)));
		}

		public void Dispose()
		{
		}

		readonly string m_path;
	}
}
