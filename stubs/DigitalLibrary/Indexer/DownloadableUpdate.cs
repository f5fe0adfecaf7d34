// Stand-in for the desktop program (Sytato.DigitalLibrary): an update offered to the user (one line of Updates.txt:
// "Type|Source|SourceVersion|Status|Location[|FallbackLocation]"); its status changes are written back at once.
using System;
using System.IO;
using System.Net;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// An update offered to the user: an application version or a resource.
	/// </summary>
	public sealed class DownloadableUpdate
	{
		internal DownloadableUpdate(UpdateManager manager, DownloadableUpdateType type, string source, string sourceVersion,
			DownloadableUpdateStatus status, string location, string fallbackLocation)
		{
			m_manager = manager;
			Type = type;
			Source = source;
			SourceVersion = sourceVersion;
			Status = status;
			Location = location;
			FallbackLocation = fallbackLocation;
		}

		/// <summary>
		/// The title shown for the update.
		/// </summary>
		public string Title
		{
			get { return Source + " " + SourceVersion; }
		}

		/// <summary>
		/// The resource ID (or the product) the update is for.
		/// </summary>
		public string Source { get; }

		/// <summary>
		/// The version the update brings.
		/// </summary>
		public string SourceVersion { get; }

		/// <summary>
		/// What the update brings.
		/// </summary>
		public DownloadableUpdateType Type { get; }

		/// <summary>
		/// The state of the update.
		/// </summary>
		public DownloadableUpdateStatus Status { get; internal set; }

		/// <summary>
		/// The size of the download in bytes (the file's length, or the Content-Length of an http(s) URL).
		/// </summary>
		public long Size
		{
			get
			{
				if (m_size == null)
					m_size = GetSize();
				return m_size.Value;
			}
		}

		/// <summary>
		/// Marks the update installed.
		/// </summary>
		public void SetIsInstalled()
		{
			m_manager.SetStatus(this, DownloadableUpdateStatus.Installed);
		}

		/// <summary>
		/// Changes the status; true if it changed.
		/// </summary>
		public bool TrySetStatus(DownloadableUpdateStatus status)
		{
			m_manager.SetStatus(this, status);
			return Status == status;
		}

		/// <summary>
		/// Reads the status again from the stored offers.
		/// </summary>
		public void RefreshStatus()
		{
			m_manager.Load();
		}

		/// <summary>
		/// The full update of the resource to download when this patch can't be applied (offered as Available).
		/// </summary>
		public DownloadableUpdate GetFallbackUpdate()
		{
			return m_manager.AddUpdate(DownloadableUpdateType.ResourceExisting, Source, SourceVersion, DownloadableUpdateStatus.Available, FallbackLocation, null);
		}

		internal string Location { get; set; }

		internal string FallbackLocation { get; set; }

		internal string Key
		{
			get { return string.Join("|", Type, Source, SourceVersion); }
		}

		private long GetSize()
		{
			if (string.IsNullOrEmpty(Location))
				return 0;
			Uri uri = new Uri(Path.IsPathRooted(Location) ? new Uri(Location).AbsoluteUri : Location);
			if (uri.IsFile)
				return File.Exists(uri.LocalPath) ? new FileInfo(uri.LocalPath).Length : 0;

			HttpWebRequest request = m_manager.CreateRequest(uri);
			request.Method = "HEAD";
			try
			{
				using (WebResponse response = request.GetResponse())
					return Math.Max(response.ContentLength, 0);
			}
			catch (WebException)
			{
				return 0;
			}
		}

		readonly UpdateManager m_manager;
		long? m_size;
	}
}
