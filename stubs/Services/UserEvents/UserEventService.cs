// Stand-in for the remote user events service (004's client, polled by 018's UserEventManager): event revisions in
// memory, one set for every caller.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Lorvinix.UserEvents.Contracts.Json;

namespace Services.UserEvents
{
	/// <summary>
	/// The user events service under /userevents/: GET events gives each event's revision with an ETag (304 when
	/// If-None-Match still matches); POST raise gives each named event a new revision (204).
	/// </summary>
	public sealed class UserEventService : Service
	{
		public override string Prefix => "userevents";

		/// <summary>
		/// Gives the event a new revision, as POST raise does.
		/// </summary>
		public void Raise(string eventName, string userId = "")
		{
			m_revisions[eventName] = Guid.NewGuid();
			m_version++;
		}

		public override ServiceResult Handle(ServiceRequest r)
		{
			if (r.Is("GET", "events"))
			{
				string eTag = "\"" + m_version.ToString(CultureInfo.InvariantCulture) + "\"";
				if (r.Headers["If-None-Match"] == eTag)
					return ServiceResult.Empty(HttpStatusCode.NotModified).WithHeader("ETag", eTag);
				var events = m_revisions.ToDictionary(x => x.Key, x => new UserEventValueDto { Revision = x.Value });
				return ServiceResult.Ok(new UserEventsDto { Events = new Sytato.Utility.ReadOnlyDictionary<string, UserEventValueDto>(events) }).WithHeader("ETag", eTag);
			}
			if (r.Is("POST", "raise"))
			{
				UserEventsToRaiseDto request = r.ReadJson<UserEventsToRaiseDto>();
				if (request == null || request.EventNames == null)
					throw new BadRequestException("No event names.");
				foreach (string eventName in request.EventNames)
					Raise(eventName);
				return ServiceResult.NoContent();
			}
			return null;
		}

		readonly Dictionary<string, Guid> m_revisions = new Dictionary<string, Guid>(StringComparer.Ordinal);
		int m_version;
	}
}
