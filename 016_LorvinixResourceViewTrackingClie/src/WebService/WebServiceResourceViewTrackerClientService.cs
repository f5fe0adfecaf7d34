/*
 * Turns a flat sequence of records into a nested tree of DTOs, grouped by source and then by
 * resource, and posts that tree in a single Submit call. Within each resource, segments keep the
 * order in which the records arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;

namespace Lorvinix.ResourceViewTracking.Client.WebService
{
	public sealed class WebServiceResourceViewTrackerClientService : IResourceViewTrackerClientService
	{
		public WebServiceResourceViewTrackerClientService(ResourceViewTrackingWebServiceClient client)
		{
			m_client = client;
		}

	    public void SubmitRecords(IEnumerable<TrackedRecord> records)
        {
            // This is a two-level map, from source to resource to segments. It relies on the value
            // equality of TrackedSourceInfo and TrackedResourceInfo, so distinct but equal
            // instances share a group.
            var sources = new Dictionary<TrackedSourceInfo, Dictionary<TrackedResourceInfo, List<TrackedSegmentInfo>>>();
            foreach (var record in records)
            {
                // GetOrAddValue creates the inner dictionary or list the first time its key
                // appears. Records (S1,R1,a), (S1,R1,b), (S1,R2,c) and (S2,R1,d) become
                // S1:{R1:[a,b], R2:[c]} and S2:{R1:[d]}.
                sources.GetOrAddValue(record.Source, () => new Dictionary<TrackedResourceInfo, List<TrackedSegmentInfo>>())
                    .GetOrAddValue(record.Resource, () => new List<TrackedSegmentInfo>()).Add(record.Segment);
            }

            // An empty records sequence still produces one request, with an empty Sources
            // collection. The response returned by Submit is not used.
            m_client.Submit(new Contracts.TrackedSourcesDto
                           {
                               Sources = sources.Select(source =>
                                   new Contracts.TrackedSourceDto
                                   {
                                       UserId = source.Key.UserId,
                                       DevApp = source.Key.DeviceAppId,
                                       UserAgent = source.Key.UserAgent,
                                       Resources = source.Value.Select(resource =>
                                           new Contracts.TrackedResourceDto
                                           {
                                               Id = resource.Key.Id,
                                               Version = resource.Key.Version,
                                               Segments = resource.Value.Select(segment =>
                                                   new Contracts.TrackedSegmentDto
                                                   {
                                                       Offset = segment.Offset,
                                                       Length = segment.Length,
                                                       DateTimeOffset = segment.DateTimeOffset
                                                   }).ToReadOnlyCollection()
                                           }).ToReadOnlyCollection()
                                   }).ToReadOnlyCollection()
                           });
        }

		#region Private fields

        readonly ResourceViewTrackingWebServiceClient m_client;

		#endregion
	}
}
