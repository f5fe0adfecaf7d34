/*
 * Pairs a source tracker with one resource, so callers pass only the segment. Each segment is
 * forwarded, together with the stored resource, to ResourceViewTrackerForSource.MarkSegmentAsRead.
 */
namespace Lorvinix.ResourceViewTracking.Client
{
	public sealed class ResourceViewTrackerForResource
	{
		public ResourceViewTrackerForResource(ResourceViewTrackerForSource trackerForSource, TrackedResourceInfo resourceInfo)
		{
			m_trackerForSource = trackerForSource;
			m_resourceInfo = resourceInfo;
		}

		public TrackedResourceInfo ResourceInfo { get { return m_resourceInfo; } }

		public void MarkSegmentAsRead(TrackedSegmentInfo segmentInfo)
		{
			m_trackerForSource.MarkSegmentAsRead(m_resourceInfo, segmentInfo);
		}

		#region Private fields

		readonly ResourceViewTrackerForSource m_trackerForSource;
		readonly TrackedResourceInfo m_resourceInfo;

		#endregion
	}
}
