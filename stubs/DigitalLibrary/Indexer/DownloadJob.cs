// Stand-in for the desktop program (Sytato.DigitalLibrary): a download job copies one file (a local path, a file:
// URI, or an http(s) URL read through the services' request factory) into its download folder on a thread of its own.
using System;
using System.IO;
using System.Net;
using System.Threading;
using Sytato.Utility.Logging;
using Sytato.Utility.Net;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// A download of one file into a folder.
	/// </summary>
	public sealed class DownloadJob
	{
		internal DownloadJob(string name, string downloadFolder, string source)
		{
			Name = name;
			DownloadFolder = downloadFolder;
			Source = source;
			m_status = DownloadStatus.Queued;
		}

		/// <summary>
		/// The name of the job.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The folder the file is downloaded into.
		/// </summary>
		public string DownloadFolder { get; }

		/// <summary>
		/// The state of the job.
		/// </summary>
		public DownloadStatus GetStatus()
		{
			return m_status;
		}

		/// <summary>
		/// How far the job has got.
		/// </summary>
		public DownloadProgress GetProgress()
		{
			return new DownloadProgress(Interlocked.Read(ref m_downloadedBytes));
		}

		internal string Source { get; }

		internal void Start(IHttpWebRequestFactory requestFactory)
		{
			m_status = DownloadStatus.Transferring;
			new Thread(() => Download(requestFactory)) { IsBackground = true, Name = "Download " + Name }.Start();
		}

		internal void Cancel()
		{
			m_bCanceled = true;
		}

		private void Download(IHttpWebRequestFactory requestFactory)
		{
			try
			{
				Uri uri = new Uri(Path.IsPathRooted(Source) ? new Uri(Source).AbsoluteUri : Source);
				Directory.CreateDirectory(DownloadFolder);
				string target = Path.Combine(DownloadFolder, Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath)));
				using (Stream input = OpenSource(uri, requestFactory))
				using (Stream output = File.Create(target))
				{
					byte[] buffer = new byte[65536];
					int count;
					while (!m_bCanceled && (count = input.Read(buffer, 0, buffer.Length)) != 0)
					{
						output.Write(buffer, 0, count);
						Interlocked.Add(ref m_downloadedBytes, count);
					}
				}
				m_status = m_bCanceled ? DownloadStatus.Failed : DownloadStatus.Finished;
			}
			catch (Exception x)
			{
				Log.Warn("Download of '{0}' failed: {1}", Source, x.Message);
				m_status = DownloadStatus.Failed;
			}
		}

		private static Stream OpenSource(Uri uri, IHttpWebRequestFactory requestFactory)
		{
			if (uri.IsFile)
				return File.OpenRead(uri.LocalPath);
			HttpWebRequest request = requestFactory != null ? requestFactory.Create(uri) : WebRequest.CreateHttp(uri);
			return request.GetResponse().GetResponseStream();
		}

		static readonly Logger Log = LogManager.GetLogger("DownloadJob");

		volatile DownloadStatus m_status;
		volatile bool m_bCanceled;
		long m_downloadedBytes;
	}
}
