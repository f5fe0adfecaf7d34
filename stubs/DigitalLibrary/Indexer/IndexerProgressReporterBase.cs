// Stand-in for the desktop program (Sytato.DigitalLibrary): reports the progress of the indexes being built, as a
// percentage of the documents to index, through the subclass's notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.SearchEngine;
using Sytato.Utility.Logging;

namespace Sytato.DigitalLibrary
{
	/// <summary>
	/// Reports the progress of building indexes.
	/// </summary>
	public abstract class IndexerProgressReporterBase : IDisposable
	{
		/// <summary>
		/// Creates the reporter.
		/// </summary>
		protected IndexerProgressReporterBase()
		{
			m_lock = new object();
			m_progresses = new List<Progress>();
		}

		/// <summary>
		/// Starts reporting: shows the begin notification, then the progress.
		/// </summary>
		public void Start()
		{
			lock (m_lock)
				m_bStarted = true;
			ShowBeginIndexingNotification();
			Report();
		}

		/// <summary>
		/// Stops reporting.
		/// </summary>
		public void Stop()
		{
			lock (m_lock)
				m_bStopped = true;
		}

		/// <summary>
		/// Holds the reports back until Resume.
		/// </summary>
		public void Pause()
		{
			lock (m_lock)
				m_bPaused = true;
		}

		/// <summary>
		/// Reports again after Pause.
		/// </summary>
		public void Resume()
		{
			lock (m_lock)
				m_bPaused = false;
			Report();
		}

		/// <summary>
		/// Adds an index with currentDocs documents to index (of totalDocs); its progress goes to the result.
		/// </summary>
		public void AddIndexerProgress(int currentDocs, int totalDocs, out IIndexerProgress indexerProgress)
		{
			Progress progress = new Progress(this, currentDocs);
			lock (m_lock)
				m_progresses.Add(progress);
			indexerProgress = progress;
		}

		public void Dispose()
		{
			Stop();
		}

		protected abstract void ShowBeginIndexingNotification();

		protected abstract void ShowIndexingProgressNotification(double percent);

		protected abstract Logger Log { get; }

		private void Report()
		{
			double percent;
			lock (m_lock)
			{
				int current = m_progresses.Sum(x => x.CurrentDocs);
				if (!m_bStarted || m_bStopped || m_bPaused || current == 0)
					return;
				percent = m_progresses.Sum(x => x.IndexedDocs) * 100.0 / current;
			}
			Log.Debug("Indexing progress: {0:0.#}%", percent);
			ShowIndexingProgressNotification(percent);
		}

		private sealed class Progress : IIndexerProgress
		{
			public Progress(IndexerProgressReporterBase reporter, int currentDocs)
			{
				m_reporter = reporter;
				CurrentDocs = currentDocs;
			}

			public int CurrentDocs { get; }

			public int IndexedDocs { get; private set; }

			public void SetIndexedDocuments(int count)
			{
				lock (m_reporter.m_lock)
					IndexedDocs = count;
				m_reporter.Report();
			}

			readonly IndexerProgressReporterBase m_reporter;
		}

		readonly object m_lock;
		readonly List<Progress> m_progresses;
		bool m_bStarted;
		bool m_bStopped;
		bool m_bPaused;
	}
}
