// Stand-in for the desktop program (Sytato.DigitalLibrary): the download jobs of the process.
using System.Collections.Generic;
using Sytato.Utility.Net;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// The download jobs.
	/// </summary>
	public sealed class DownloadManager
	{
		internal DownloadManager()
		{
			m_jobs = new Dictionary<string, DownloadJob>();
		}

		/// <summary>
		/// The number of jobs.
		/// </summary>
		public int GetJobCount()
		{
			lock (m_jobs)
				return m_jobs.Count;
		}

		/// <summary>
		/// Starts the job; false if it has nothing to download.
		/// </summary>
		public bool StartJob(DownloadJob job)
		{
			if (string.IsNullOrEmpty(job.Source))
				return false;
			job.Start(RequestFactory);
			return true;
		}

		/// <summary>
		/// Stops the job and forgets it (its folder stays).
		/// </summary>
		public void RemoveJob(DownloadJob job)
		{
			job.Cancel();
			lock (m_jobs)
				m_jobs.Remove(job.Name);
		}

		internal IHttpWebRequestFactory RequestFactory { get; set; }

		internal DownloadJob CreateJob(string name, string downloadFolder, string source)
		{
			DownloadJob job = new DownloadJob(name, downloadFolder, source);
			lock (m_jobs)
				m_jobs[name] = job;
			return job;
		}

		internal DownloadJob GetJob(string name)
		{
			lock (m_jobs)
				return m_jobs.TryGetValue(name, out DownloadJob job) ? job : null;
		}

		readonly Dictionary<string, DownloadJob> m_jobs;
	}
}
