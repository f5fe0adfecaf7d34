using System;
using System.Linq;
using System.Threading;
using Sytato.Utility;
using Wintellect.PowerCollections;

namespace Lorvinix.ResourceViewTracking.Client
{
	// This collects one or more TrackedSegments, which are segments of a resource that have been loaded in a view.
	public sealed class TrackedSegmentFilter : IDisposable
	{
		public TrackedSegmentFilter(ResourceViewTrackerForResource resourceViewTracker)
		{
			m_lock = new object();
			m_resourceViewTracker = resourceViewTracker;
			m_trackedSegments = new Deque<TrackedSegmentInfo>();
		}

		/// Marks the specified segment as read soon.
		/// <param name="segment">The segment to mark as read soon.</param>
		public void MarkSegmentAsRead(TrackedSegmentInfo segment)
		{
			lock (m_lock)
			{
				// Add segment to the back of the queue. It will be saved after the call to the timer handler (below).
				m_trackedSegments.AddToBack(segment);

				// Set up timer to save segments as being read soon.
				MarkSegmentsAsReadSoon();
			}
		}

		public void Dispose()
		{
			lock (m_lock)
			{
				if (m_markSegmentsAsReadTimer != null)
				{
					// Mark segments to be read without starting the timer to do it.
					const bool c_startTimerIfNecessary = false;
					MarkSegmentsAsRead(c_startTimerIfNecessary);

					// Remove any remaining segments.
					m_trackedSegments.Clear();
				}
			}
		}

		private void MarkSegmentsAsRead(bool startTimerIfNecessary)
		{
			lock (m_lock)
			{
				// Kill our timer.
				DisposableUtility.Dispose(ref m_markSegmentsAsReadTimer);

				// Record each segment that's been in view "long enough". Note that there are probably more segments
				// that are old enough than just the ones we get here; for example, segments may have been added in
				// a weird order or they may be separated in time if the app skipped a segment or the time between
				// adding two segments was longer than our minimum. We don't handle that case because we don't expect
				// to encounter it.
				DateTime utcNow = DateTime.UtcNow;
				// Only the front is checked: the loop stops at the first segment younger than a
				// second, even if later ones are older.
				while (m_trackedSegments.Count != 0 && (utcNow - m_trackedSegments.GetAtFront().DateTimeOffset) > c_minimumVisibleTimeSpanForReadSegment)
				{
					// We found a segment that's been in view long enough.
					TrackedSegmentInfo segment = m_trackedSegments.RemoveFromFront();

					// Try to expand the segment as much as possible -- combine with previous and future segments if they overlap the current segment recorded
					TrackedSegmentInfo nextSegment = m_trackedSegments.LastOrDefault(s => (s.DateTimeOffset - segment.DateTimeOffset) <= c_minimumVisibleTimeSpanForReadSegment); // nextSegment can be older than segment here if the user scrolled up
					if (nextSegment != null)
					{
						// Orders the pair by offset so the overlap is measured from the later
						// start.
						bool nextSegmentFirst = nextSegment.Offset > segment.Offset;
						TrackedSegmentInfo firstSegment = nextSegmentFirst ? segment : nextSegment;
						TrackedSegmentInfo secondSegment = nextSegmentFirst ? nextSegment : segment;
						// Overlap length. Example: first 100+50, second 120+40 gives min(40,
						// 150-120)=30, so range 120+30.
						int length = Math.Min(secondSegment.Length, firstSegment.Offset + firstSegment.Length - secondSegment.Offset);
						// No overlap means the segment is dropped, not recorded on its own.
						segment = length > 0 ? new TrackedSegmentInfo(secondSegment.Offset, length, segment.DateTimeOffset) : null;
					}

                    if (segment != null)
					    m_resourceViewTracker.MarkSegmentAsRead(segment);
				}

				// The timer is single-shot, so it is rearmed only while segments still wait.
				if (startTimerIfNecessary && m_trackedSegments.Count != 0)
					MarkSegmentsAsReadSoon();
			}
		}

		/// <summary>
		/// Callers hold m_lock; a timer already pending is reused rather than replaced.
		/// </summary>
		private void MarkSegmentsAsReadSoon()
		{
			if (m_markSegmentsAsReadTimer == null)
			{
				TimerCallback callback = state =>
				{
					const bool c_startTimerIfNecessary = true;
					MarkSegmentsAsRead(c_startTimerIfNecessary);
				};
				// Fires once after one second; the infinite period stops it repeating.
				m_markSegmentsAsReadTimer = new Timer(callback, null, c_minimumVisibleTimeSpanForReadSegment, TimeSpan.FromMilliseconds(Timeout.Infinite));
			}
		}

		#region Private fields

		/// <summary>
		/// Segments must stay in view longer than this to be counted, and segments within this gap
		/// are merged.
		/// </summary>
		static readonly TimeSpan c_minimumVisibleTimeSpanForReadSegment = TimeSpan.FromSeconds(1);

		readonly object m_lock;
		readonly ResourceViewTrackerForResource m_resourceViewTracker;
		Timer m_markSegmentsAsReadTimer;
		readonly Deque<TrackedSegmentInfo> m_trackedSegments;

		#endregion
	}
}
