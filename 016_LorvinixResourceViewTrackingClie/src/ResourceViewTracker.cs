/*
 * Collects read segments per source and resource in memory, merging each new segment into a recent
 * nearby one, and moves them to a repository and then a web service on a background thread.
 * MarkSegmentAsRead records segments under m_lock and arms save and submit timers. The thread
 * started by Start wakes on those timers or on Monitor.Pulse, saves segments older than the merge
 * window to the repository, and submits saved records in batches. Stop makes the thread save
 * everything, submit and exit, while Dispose saves everything, cancels the thread and waits for
 * it. Start succeeds only once per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sytato.Utility;
using Sytato.Utility.Logging;
using Sytato.Utility.Net;
using Sytato.Utility.Threading;

namespace Lorvinix.ResourceViewTracking.Client
{
	public class ResourceViewTracker : DisposableService
	{
		public ResourceViewTracker(IResourceViewTrackerClientRepository repository,
			IResourceViewTrackerClientService service)
		{
			m_repository = repository;
			m_service = service;
			m_lock = new object();
			m_shouldSaveTimer = new TimeoutTimer();
			m_shouldSubmitTimer = new TimeoutTimer();
			// Nested maps from source to resource to that resource's segment list; GetSegmentList
			// creates missing entries on demand.
			m_sources = new Dictionary<TrackedSourceInfo, Dictionary<TrackedResourceInfo, List<TrackedSegmentInfo>>>();
			MaximumTimeSpanBetweenMergedSegments = TimeSpan.FromMinutes(1);
			MaximumDistanceBetweenMergedSegments = 10;
			BackgroundSaveInterval = TimeSpan.FromMinutes(1.5);
			BackgroundSubmitInterval = TimeSpan.FromMinutes(5);
		}

		public bool IsOffline
		{
			get
			{
				bool isOffline;
				lock (m_lock)
				{
				    isOffline = m_isOffline;
				}

			    return isOffline;
			}
			set
			{
				lock (m_lock)
					m_isOffline = value;
			}
		}

		public bool IsRunning
		{
			get
			{
                bool isRunning;
			    lock (m_lock)
			        isRunning = m_status == OurStatus.Running || m_status == OurStatus.Stopping;

                return isRunning;
			}
		}

		public event EventHandler IsRunningChanged;

		public void Start()
		{
			Log.Info("Starting background thread.");
			lock (m_lock)
			{
				// Only a fresh instance can start; a Stopped tracker also fails here, so it cannot
				// be restarted.
				if (m_status != OurStatus.Ready)
					throw new InvalidOperationException("ResourceViewTracker was already started.");

				m_workState = new OurWorkState();
				m_status = OurStatus.Running;

				m_threadCompleted = new ManualResetEvent(false);

				m_thread = new Thread(BackgroundThreadProc) { Name = "ResourceViewTracker" };
				m_thread.Start();
			}
			RaiseIsRunningChanged();
		}

		public void SubmitNow()
		{
			Log.Info("Submitting at client request.");
			lock (m_lock)
			{
				if (m_status == OurStatus.Ready)
					throw new InvalidOperationException("ResourceViewTracker was not started.");

				if (m_status == OurStatus.Running)
				{
					// Zeroing both timers makes the next loop pass save and submit, and Pulse
					// wakes the thread from its wait; when Stopping or Stopped nothing happens.
					m_shouldSaveTimer.Reset(TimeSpan.Zero);
					m_shouldSubmitTimer.Reset(TimeSpan.Zero);
					Monitor.Pulse(m_lock);
				}
			}
		}

		public void Stop()
		{
			Log.Info("Stopping background thread.");
			lock (m_lock)
			{
				if (m_status == OurStatus.Ready)
					throw new InvalidOperationException("ResourceViewTracker was not started.");

				if (m_status == OurStatus.Running)
				{
					// Does not wait; the thread's next pass saves every segment, submits, exits
					// and sets the status to Stopped.
					m_status = OurStatus.Stopping;
					Monitor.Pulse(m_lock);
				}
			}
		}

		public ResourceViewTrackerForSource GetTrackerForSource(TrackedSourceInfo sourceInfo)
		{
			return new ResourceViewTrackerForSource(this, sourceInfo);
		}

		public void MarkSegmentAsRead(TrackedSourceInfo sourceInfo, TrackedResourceInfo resourceInfo, TrackedSegmentInfo segmentInfo)
		{
			VerifyNotDisposed();

			lock (m_lock)
			{
				// Merge the segment with any overlapping or adjacent segments that are newly visited.

				var segments = GetSegmentList(m_sources, sourceInfo, resourceInfo);
				int i;
				// Scans from newest to oldest and merges into the first segment that accepts the
				// new one; i ends at -1 when none did.
				for (i = segments.Count - 1; i >= 0; i--)
				{
					var oldSegment = segments[i];
					var newSegment = MergeSegments(oldSegment, segmentInfo);
					if (newSegment != null)
					{
						Log.Debug("Merged segment: ({0}) + ({1}) = ({2})",
							oldSegment, segmentInfo, newSegment);
						segments[i] = newSegment;
						break;
					}
				}
				if (i < 0)
				{
					Log.Debug("Added segment: {0}", segmentInfo);
					segments.Add(segmentInfo);
				}

				// A timer is armed only when idle, so later reads do not push back a deadline that
				// is already set.
				if (m_shouldSaveTimer.IsInfinite)
				{
					m_shouldSaveTimer.Reset(BackgroundSaveInterval);
				}

				if (m_shouldSubmitTimer.IsInfinite)
				{
					m_shouldSubmitTimer.Reset(BackgroundSubmitInterval);
				}

				// Wakes the thread so it recomputes its wait from the newly armed timers.
				Monitor.Pulse(m_lock);
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Pending segments go to the repository before the thread is cancelled, recent
				// ones included, because keepDate is null.
				if (disposing)
				{
					// Save any outstanding data.
					SavePendingRecords(null);

					// Terminate the worker thread.
					if (m_threadCompleted != null)
					{
						// m_threadCompleted is null when Start was never called. Cancel followed
						// by Pulse lets a thread blocked in Monitor.Wait see Canceled at once.
						Log.Info("Dispose: Cancelling background thread.");
						m_workState.Cancel();
						lock (m_lock)
							Monitor.Pulse(m_lock);
						Log.Info("Dispose: Waiting for background thread to terminate.");
						// Blocks until the thread has set its status to Stopped and signalled.
						m_threadCompleted.WaitOne();
						DisposableUtility.Dispose(ref m_threadCompleted);
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Largest forward time gap, 1 minute by default, for a new segment to merge into an old
		/// one; background saves also keep segments younger than this in memory.
		/// </summary>
		internal TimeSpan MaximumTimeSpanBetweenMergedSegments { get; set; }

		/// <summary>
		/// Largest gap in offset units, 10 by default, between the end of one segment and the start
		/// of the next that still merges.
		/// </summary>
		internal int MaximumDistanceBetweenMergedSegments { get; set; }

		internal TimeSpan BackgroundSaveInterval { get; set; }

		internal TimeSpan BackgroundSubmitInterval { get; set; }

		internal List<TrackedRecord> GetPendingRecords()
		{
			List<TrackedRecord> allRecords;
			lock (m_lock)
			{
				// Flattens the nested maps into one record per segment, built into a new list
				// under the lock.
				allRecords = m_sources.SelectMany(sourcePair =>
					sourcePair.Value.SelectMany(resourcePair =>
						resourcePair.Value.Select(segment =>
							new TrackedRecord(sourcePair.Key, resourcePair.Key, segment)))).ToList();
			}
			return allRecords;
		}

		internal void SavePendingRecords(DateTime? keepDate)
		{
			lock (m_lock)
			{
				// The rebuilt maps hold only kept segments, so emptied resources and sources
				// disappear when m_sources is swapped.
				var newSources = new Dictionary<TrackedSourceInfo, Dictionary<TrackedResourceInfo, List<TrackedSegmentInfo>>>();
				var allRecords = new List<TrackedRecord>();

				foreach (var sourcePair in m_sources)
				{
					foreach (var resourcePair in sourcePair.Value)
					{
						// Work on getting the segment lists only lazily.
						List<TrackedSegmentInfo> newSegments = null;

						foreach (var segment in resourcePair.Value)
						{
							// Lifted comparison: with keepDate null it is false, so every segment
							// is saved; otherwise segments at or after keepDate stay in memory
							// where later reads can still merge into them.
							if (segment.DateTimeOffset >= keepDate)
							{
								if (newSegments == null)
									newSegments = GetSegmentList(newSources, sourcePair.Key, resourcePair.Key);
								newSegments.Add(segment);
							}
							else
							{
								allRecords.Add(new TrackedRecord(sourcePair.Key, resourcePair.Key, segment));
							}
						}
					}
				}

				Log.Debug("Saving {0} pending records.", allRecords.Count);
				m_repository.AddRecordsToSubmit(allRecords);

				m_sources = newSources;
			}
		}

		internal void SubmitSavedRecords()
		{
			// While offline nothing is submitted and saved records wait in the repository.
			if (!m_isOffline)
			{
				ITrackedRecordsToSubmit recordsToSubmit;
				do
				{
                    recordsToSubmit = m_repository.GetRecordsToSubmit(c_maxRecordCountPerSubmit);
					// An empty batch is not sent, but IsPartial still decides whether to fetch
					// another.
					if (recordsToSubmit.Records.Count != 0)
					{
						try
						{
							Log.Debug("Submitting {0} records to service.", recordsToSubmit.Records.Count);
							m_service.SubmitRecords(recordsToSubmit.Records);
							// Records are marked as submitted only after the service accepts them;
							// after a web service error they stay saved for the next pass.
							recordsToSubmit.Submitted();
						}
						catch (WebServiceException ex)
						{
							Log.Error("Error submitting records to web service: " + ex);
							// The first service error ends this pass; remaining batches wait for
							// the next submit.
							break;
						}
					}
				} while (recordsToSubmit.IsPartial);
			}
		}

		private void RaiseIsRunningChanged()
		{
			EventHandlerUtility.Raise(IsRunningChanged, this);
		}

		private static List<TrackedSegmentInfo> GetSegmentList(
			Dictionary<TrackedSourceInfo,
			Dictionary<TrackedResourceInfo, List<TrackedSegmentInfo>>> sources,
			TrackedSourceInfo sourceInfo,
			TrackedResourceInfo resourceInfo)
		{
			return sources.GetOrAddValue(sourceInfo,
				() => new Dictionary<TrackedResourceInfo, List<TrackedSegmentInfo>>())
				.GetOrAddValue(resourceInfo,
					() => new List<TrackedSegmentInfo>());
		}

		private TrackedSegmentInfo MergeSegments(TrackedSegmentInfo oldSegment, TrackedSegmentInfo newSegment)
		{
			// Only a segment no older than oldSegment and at most the merge window newer can
			// merge: with the default, 30 s later merges, 90 s later or any earlier time does not.
			var timeSpan = newSegment.DateTimeOffset - oldSegment.DateTimeOffset;
			if (timeSpan > MaximumTimeSpanBetweenMergedSegments || timeSpan < TimeSpan.Zero)
				return null;

			// Orders the two by offset; on equal offsets the new segment counts as first.
			bool oldFirst = newSegment.Offset > oldSegment.Offset;

			var firstSegment = oldFirst ? oldSegment : newSegment;
			var secondSegment = oldFirst ? newSegment : oldSegment;

			// The result keeps the old timestamp, so a run of reads cannot stretch a segment's
			// merge window forward.
			return MergeOrderedSegments(firstSegment, secondSegment, oldSegment.DateTimeOffset);
		}

		private TrackedSegmentInfo MergeOrderedSegments(TrackedSegmentInfo firstSegment, TrackedSegmentInfo secondSegment, DateTimeOffset oldDate)
		{
			// With distance 10, first at offset 0 length 20 and second at 25: 0+20+10=30 is not
			// below 25, so they merge.
			if (firstSegment.Offset + firstSegment.Length + MaximumDistanceBetweenMergedSegments < secondSegment.Offset)
				return null;

			// Continuing: newLength=(25+10)-0=35. Max keeps the first length when the second lies
			// inside it, e.g. first 0/50 and second 10/5 give 15, so 50 is kept.
			int newLength = (secondSegment.Offset + secondSegment.Length) - firstSegment.Offset;
			return new TrackedSegmentInfo(firstSegment.Offset, Math.Max(firstSegment.Length, newLength), oldDate);
		}

		private void BackgroundThreadProc()
		{
			Log.Info("Background thread started.");
			while (!m_workState.Canceled)
			{
				bool stopping, shouldSubmit, shouldSave;
				lock (m_lock)
				{
					stopping = m_status == OurStatus.Stopping;
					// Stopping forces a submit, and any submit forces a save first, so records
					// reach the repository before submission.
					shouldSubmit = stopping || m_shouldSubmitTimer.TimedOut;
					shouldSave = shouldSubmit || m_shouldSaveTimer.TimedOut;
				}

				// Checked again after leaving the lock so Dispose can end the thread before it
				// touches the repository.
				if (m_workState.Canceled)
					break;

				if (shouldSave)
				{
					// While running, segments from the last merge window stay in memory; when
					// stopping, null saves all of them.
					DateTime? keepDate = stopping ? (DateTime?) null : DateTime.UtcNow - MaximumTimeSpanBetweenMergedSegments;
					Log.Debug("Background save pending records {0}.", keepDate != null ? "since " + keepDate : "before stopping");
					SavePendingRecords(keepDate);
					// Reset with -1 after the pass; MarkSegmentAsRead arms a timer again only when
					// it reports IsInfinite.
					m_shouldSaveTimer.Reset(-1);
					if (shouldSubmit)
					{
						Log.Debug("Background submit saved records.");
						SubmitSavedRecords();
						m_shouldSubmitTimer.Reset(-1);
					}
				}

				if (m_workState.Canceled || stopping)
					break;

				lock (m_lock)
				{
					// Sleeps until the nearer timer runs out; Monitor.Wait releases m_lock, so
					// MarkSegmentAsRead, SubmitNow, Stop and Dispose can Pulse it awake early.
					var sleepTime = new[] { m_shouldSaveTimer.RemainingTimeSpan, m_shouldSubmitTimer.RemainingTimeSpan }.Min();
					Log.Debug("Background wait: {0}", sleepTime);
					Monitor.Wait(m_lock, sleepTime);
				}
			}

			// Status becomes Stopped and the event fires before m_threadCompleted is set, which
			// Dispose waits on.
			lock (m_lock)
				m_status = OurStatus.Stopped;

			RaiseIsRunningChanged();

			m_threadCompleted.Set();

			Log.Info("Background thread terminated.");
		}

		/// <summary>
		/// Largest batch requested from the repository per submit call.
		/// </summary>
		private const int c_maxRecordCountPerSubmit = 1000;

		private static readonly Logger Log = LogManager.GetLogger("ResourceViewTracker");

		private readonly IResourceViewTrackerClientRepository m_repository;
		private readonly IResourceViewTrackerClientService m_service;
		private readonly object m_lock;
		private Dictionary<TrackedSourceInfo, Dictionary<TrackedResourceInfo, List<TrackedSegmentInfo>>> m_sources;
		private Thread m_thread;
		private OurStatus m_status;
		private OurWorkState m_workState;
		private ManualResetEvent m_threadCompleted;
		private bool m_isOffline;

		private readonly TimeoutTimer m_shouldSaveTimer;
		private readonly TimeoutTimer m_shouldSubmitTimer;

		/// <summary>
		/// Cancellation flag set by Dispose and polled by the thread; volatile lets the thread see
		/// the write without taking m_lock.
		/// </summary>
		private sealed class OurWorkState : IWorkState
		{
			public void Cancel()
			{
				m_canceled = true;
			}

			public bool Canceled
			{
				get { return m_canceled; }
			}

			private volatile bool m_canceled;
		}

		/// <summary>
		/// Moves forward only: Ready to Running in Start, Running to Stopping in Stop, and to
		/// Stopped when the thread exits.
		/// </summary>
		private enum OurStatus
		{
			Ready,
			Running,
			Stopping,
			Stopped
		}
	}
}
