// Stand-in for the desktop program (Sytato.DigitalLibrary): the updates offered to the user, kept in Updates.txt in
// the user's folder, one per line: "Type|Source|SourceVersion|Status|Location[|FallbackLocation]" (Location: a file
// path, a file: URI or an http(s) URL). Queued, Downloading and WaitingToInstall updates are in progress.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Sytato.Utility.Net;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// The updates offered to the user.
	/// </summary>
	public sealed class UpdateManager
	{
		internal UpdateManager(string userFolder)
		{
			m_userFolder = userFolder;
			m_updates = new List<DownloadableUpdate>();
			Load();
		}

		/// <summary>
		/// The updates that are queued, downloading or waiting to be installed.
		/// </summary>
		public IEnumerable<DownloadableUpdate> GetInProgressUpdates()
		{
			Load();
			lock (m_updates)
			{
				return m_updates.Where(x => x.Status == DownloadableUpdateStatus.Queued || x.Status == DownloadableUpdateStatus.Downloading ||
					x.Status == DownloadableUpdateStatus.WaitingToInstall).ToList();
			}
		}

		/// <summary>
		/// True if any update is in progress.
		/// </summary>
		public bool HasInProgressUpdates()
		{
			return GetInProgressUpdates().Any();
		}

		/// <summary>
		/// The folder the update is downloaded into.
		/// </summary>
		public string GetDownloadFolder(DownloadableUpdate update)
		{
			return Path.Combine(m_userFolder, "Downloads", GetJobName(update));
		}

		/// <summary>
		/// The download job of the update, or null.
		/// </summary>
		public DownloadJob GetDownloadJob(DownloadManager downloadManager, DownloadableUpdate update)
		{
			return downloadManager.GetJob(GetJobName(update));
		}

		/// <summary>
		/// Creates the download job of the update (not started).
		/// </summary>
		public DownloadJob CreateDownloadJob(DownloadManager downloadManager, DownloadableUpdate update)
		{
			return downloadManager.CreateJob(GetJobName(update), GetDownloadFolder(update), update.Location);
		}

		/// <summary>
		/// A download size for people ("512 KB", "1.5 MB", "2.25 GB").
		/// </summary>
		public static string RenderDownloadSize(long bytes)
		{
			if (bytes < 1024 * 1024)
				return string.Format(CultureInfo.CurrentCulture, "{0:0} KB", Math.Ceiling(bytes / 1024.0));
			if (bytes < 1024L * 1024 * 1024)
				return string.Format(CultureInfo.CurrentCulture, "{0:0.#} MB", bytes / (1024.0 * 1024));
			return string.Format(CultureInfo.CurrentCulture, "{0:0.##} GB", bytes / (1024.0 * 1024 * 1024));
		}

		internal IHttpWebRequestFactory RequestFactory { get; set; }

		internal HttpWebRequest CreateRequest(Uri uri)
		{
			return RequestFactory != null ? RequestFactory.Create(uri) : WebRequest.CreateHttp(uri);
		}

		/// <summary>
		/// Reads the offers again; updates already known keep their objects and take the stored status.
		/// </summary>
		internal void Load()
		{
			lock (m_updates)
			{
				List<DownloadableUpdate> updates = new List<DownloadableUpdate>();
				foreach (string line in HostFiles.ReadLines(UpdatesPath))
				{
					string[] fields = line.Split('|').Select(x => x.Trim()).ToArray();
					DownloadableUpdateType type = (DownloadableUpdateType) Enum.Parse(typeof(DownloadableUpdateType), fields[0]);
					DownloadableUpdateStatus status = (DownloadableUpdateStatus) Enum.Parse(typeof(DownloadableUpdateStatus), fields[3]);
					string key = string.Join("|", type, fields[1], fields[2]);
					DownloadableUpdate update = m_updates.FirstOrDefault(x => x.Key == key);
					if (update == null)
					{
						update = new DownloadableUpdate(this, type, fields[1], fields[2], status, fields[4], fields.Length > 5 ? fields[5] : null);
					}
					else
					{
						update.Status = status;
						update.Location = fields[4];
						update.FallbackLocation = fields.Length > 5 ? fields[5] : null;
					}
					updates.Add(update);
				}
				m_updates.Clear();
				m_updates.AddRange(updates);
			}
		}

		internal void SetStatus(DownloadableUpdate update, DownloadableUpdateStatus status)
		{
			lock (m_updates)
			{
				update.Status = status;
				Save();
			}
		}

		internal DownloadableUpdate AddUpdate(DownloadableUpdateType type, string source, string sourceVersion, DownloadableUpdateStatus status,
			string location, string fallbackLocation)
		{
			lock (m_updates)
			{
				Load();
				DownloadableUpdate update = m_updates.FirstOrDefault(x => x.Key == string.Join("|", type, source, sourceVersion));
				if (update == null)
				{
					update = new DownloadableUpdate(this, type, source, sourceVersion, status, location, fallbackLocation);
					m_updates.Add(update);
					Save();
				}
				return update;
			}
		}

		private void Save()
		{
			HostFiles.WriteLines(UpdatesPath, m_updates.Select(x => string.Join("|", x.Type, x.Source, x.SourceVersion, x.Status, x.Location) +
				(x.FallbackLocation == null ? "" : "|" + x.FallbackLocation)));
		}

		private static string GetJobName(DownloadableUpdate update)
		{
			string name = string.Join("-", update.Type, update.Source, update.SourceVersion);
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			return name;
		}

		private string UpdatesPath
		{
			get { return Path.Combine(m_userFolder, "Updates.txt"); }
		}

		readonly string m_userFolder;
		readonly List<DownloadableUpdate> m_updates;
	}
}
