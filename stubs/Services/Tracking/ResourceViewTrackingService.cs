// Stand-in for the remote resource view tracking service (016's client): keeps what it was sent.
using System.Collections.Generic;
using Lorvinix.ResourceViewTracking.Contracts;

namespace Services.Tracking
{
	/// <summary>
	/// The resource view tracking service under /tracking/: POST submit takes a TrackedSourcesDto and answers 204;
	/// GET submitted (the stand-in's own route) gives what was submitted so far.
	/// </summary>
	public sealed class ResourceViewTrackingService : Service
	{
		public override string Prefix => "tracking";

		/// <summary>
		/// What was submitted, in order.
		/// </summary>
		public IReadOnlyList<TrackedSourcesDto> Submitted => m_submitted;

		public override ServiceResult Handle(ServiceRequest r)
		{
			if (r.Is("POST", "submit"))
			{
				TrackedSourcesDto sources = r.ReadJson<TrackedSourcesDto>();
				if (sources == null || sources.Sources == null)
					throw new BadRequestException("No sources.");
				m_submitted.Add(sources);
				return ServiceResult.NoContent();
			}
			if (r.Is("GET", "submitted"))
				return ServiceResult.Ok(m_submitted);
			return null;
		}

		readonly List<TrackedSourcesDto> m_submitted = new List<TrackedSourcesDto>();
	}
}
