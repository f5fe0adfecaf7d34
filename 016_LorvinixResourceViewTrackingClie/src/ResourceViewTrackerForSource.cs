/*
 * Pairs a ResourceViewTracker with one source. Per-resource trackers created here send their
 * segments back through MarkSegmentAsRead, which adds this source before calling the underlying
 * tracker.
 */
namespace Lorvinix.ResourceViewTracking.Client
{
	public sealed class ResourceViewTrackerForSource
	{
		public TrackedSourceInfo SourceInfo { get { return m_sourceInfo; } }

		public ResourceViewTrackerForResource GetTrackerForResource(TrackedResourceInfo resourceInfo)
		{
			return new ResourceViewTrackerForResource(this, resourceInfo);
		}

		public void MarkSegmentAsRead(TrackedResourceInfo resourceInfo, TrackedSegmentInfo segmentInfo)
		{
			m_tracker.MarkSegmentAsRead(m_sourceInfo, resourceInfo, segmentInfo);
		}

		#region Internal methods

		/// <summary>
		/// The constructor is internal, so only code in this assembly can create an instance.
		/// </summary>
		internal ResourceViewTrackerForSource(ResourceViewTracker tracker, TrackedSourceInfo sourceInfo)
		{
			m_tracker = tracker;
			m_sourceInfo = sourceInfo;
		}

		#endregion

		#region Private fields

		readonly ResourceViewTracker m_tracker;
		readonly TrackedSourceInfo m_sourceInfo;

		#endregion
	}
}
