// Stand-in for the desktop program (Sytato.DigitalLibrary): the user's resources and their discovery. Discovery
// installs the downloaded resources (DownloadedResources/<id>/* into Resources/), then lists Resources/ into
// Discovered.txt ("id|version|path"; the version is the first line of the file) and counts the revision in
// Revision.txt; the flag file DiscoveryRequired asks for the next one.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Sytato.Utility;

namespace Sytato.DigitalLibrary
{
	public partial class ResourceManager : INotifyPropertyChanged
	{
		/// <summary>
		/// True if the resources must be discovered (never done, or asked for).
		/// </summary>
		public bool IsDiscoveryRequired()
		{
			return File.Exists(DiscoveryRequiredPath) || !File.Exists(DiscoveredPath);
		}

		/// <summary>
		/// Asks for a discovery.
		/// </summary>
		public void RequireDiscovery()
		{
			Directory.CreateDirectory(UserFolder);
			File.WriteAllText(DiscoveryRequiredPath, "");
		}

		/// <summary>
		/// Starts a discovery on a thread of its own; false if one is running.
		/// </summary>
		public bool StartResourceDiscovery()
		{
			lock (m_lock)
			{
				if (m_bDiscovering)
					return false;
				m_bDiscovering = true;
				m_bStopDiscovery = false;
				m_bPauseDiscovery = false;
			}
			new Thread(Discover) { IsBackground = true, Name = "ResourceDiscovery" }.Start();
			return true;
		}

		/// <summary>
		/// Stops a running discovery.
		/// </summary>
		public void StopResourceDiscovery()
		{
			lock (m_lock)
			{
				m_bStopDiscovery = true;
				Monitor.PulseAll(m_lock);
			}
		}

		/// <summary>
		/// Pauses a running discovery.
		/// </summary>
		public void PauseResourceDiscovery()
		{
			lock (m_lock)
				m_bPauseDiscovery = true;
		}

		/// <summary>
		/// Resumes a paused discovery.
		/// </summary>
		public void ResumeResourceDiscovery()
		{
			lock (m_lock)
			{
				m_bPauseDiscovery = false;
				Monitor.PulseAll(m_lock);
			}
		}

		/// <summary>
		/// True while a discovery runs; PropertyChanged tells when it changes.
		/// </summary>
		public bool IsDiscovering
		{
			get
			{
				lock (m_lock)
					return m_bDiscovering;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised when a discovery ends.
		/// </summary>
		public event EventHandler<ResourceManagerScanningCompletedEventArgs> ScanningCompleted;

		/// <summary>
		/// The number of discoveries done so far (0: none yet).
		/// </summary>
		public int GetLatestRevisionNumber()
		{
			string text = HostFiles.ReadLines(RevisionPath).FirstOrDefault();
			return text == null ? 0 : int.Parse(text);
		}

		/// <summary>
		/// The file of the discovered resource, or null.
		/// </summary>
		public string GetResourceLocation(string resourceId)
		{
			return GetDiscoveredResources().Where(x => x[0] == resourceId).Select(x => x[2]).FirstOrDefault();
		}

		/// <summary>
		/// True if the user hid the resource (its ID is a line of HiddenResources.txt).
		/// </summary>
		public bool IsResourceHidden(string resourceId)
		{
			return HostFiles.ReadLines(Path.Combine(UserFolder, "HiddenResources.txt")).Contains(resourceId);
		}

		/// <summary>
		/// Opens the resource added in memory (see AddResource), else the discovered one (null if there is none);
		/// dispose the result to close it.
		/// </summary>
		public Scope OpenResource(string resourceId, out Resource resource)
		{
			resource = OpenResource(resourceId);
			if (resource != null || UserFolder == null)
				return Scope.Empty;
			string[] found = GetDiscoveredResources().FirstOrDefault(x => x[0] == resourceId);
			resource = found == null ? null : new Resource { Version = found[1] };
			return Scope.Empty;
		}

		/// <summary>
		/// The folder that downloaded resources are put in until discovery installs them.
		/// </summary>
		public DirectoryInfo GetDownloadedResourcesFolder()
		{
			return new DirectoryInfo(Path.Combine(UserFolder, "DownloadedResources"));
		}

		/// <summary>
		/// The discovered resources: ID, version, path.
		/// </summary>
		internal List<string[]> GetDiscoveredResources()
		{
			return HostFiles.ReadLines(DiscoveredPath).Select(x => x.Split('|')).ToList();
		}

		internal string DiscoveredPath
		{
			get { return Path.Combine(UserFolder, "Discovered.txt"); }
		}

		internal string UserFolder { get; set; }

		private string DiscoveryRequiredPath
		{
			get { return Path.Combine(UserFolder, "DiscoveryRequired"); }
		}

		private string RevisionPath
		{
			get { return Path.Combine(UserFolder, "Revision.txt"); }
		}

		private void Discover()
		{
			string resourcesFolder = Path.Combine(UserFolder, "Resources");
			Directory.CreateDirectory(resourcesFolder);
			DirectoryInfo downloaded = GetDownloadedResourcesFolder();
			if (downloaded.Exists)
			{
				foreach (FileInfo file in downloaded.GetDirectories().SelectMany(x => x.GetFiles()))
				{
					string target = Path.Combine(resourcesFolder, file.Name);
					FileUtility.TryDelete(target);
					file.CopyTo(target);
				}
			}

			List<string> lines = new List<string>();
			ResourceManagerScanResult result = ResourceManagerScanResult.Success;
			foreach (string path in Directory.GetFiles(resourcesFolder).OrderBy(x => x, StringComparer.Ordinal))
			{
				lock (m_lock)
				{
					while (m_bPauseDiscovery && !m_bStopDiscovery)
						Monitor.Wait(m_lock);
					if (m_bStopDiscovery)
						result = ResourceManagerScanResult.Cancelled;
				}
				if (result != ResourceManagerScanResult.Success)
					break;

				string version = File.ReadLines(path).Select(x => x.Trim()).FirstOrDefault() ?? "";
				lines.Add(string.Join("|", Path.GetFileNameWithoutExtension(path), version, path));
			}

			if (result == ResourceManagerScanResult.Success)
			{
				HostFiles.WriteLines(DiscoveredPath, lines);
				HostFiles.WriteLines(RevisionPath, new[] { (GetLatestRevisionNumber() + 1).ToString() });
				FileUtility.TryDelete(DiscoveryRequiredPath);
			}

			EventHandlerUtility.Raise(ScanningCompleted, this, new ResourceManagerScanningCompletedEventArgs(result));
			lock (m_lock)
				m_bDiscovering = false;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDiscovering"));
		}

		readonly object m_lock = new object();
		bool m_bDiscovering;
		bool m_bStopDiscovery;
		bool m_bPauseDiscovery;
	}
}
