// Stand-in for the remote user events service (004's client, polled by 018's UserEventManager): each user's event
// revisions in memory, with an ETag over them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lorvinix.UserEvents.Contracts.Json;

namespace Services.UserEvents
{
	/// <summary>
	/// The user events service under /userevents/: GET events gives the calling user's events, each with its revision,
	/// and an ETag (304 when If-None-Match still matches); POST raise gives the named events of each listed user a new
	/// revision (204). The calling user is the user name of the request's Basic credentials
	/// (WebServiceRequestSettings.Credentials), or "" for a request without them.
	/// </summary>
	public sealed class UserEventService : Service
	{
		public override string Prefix => "userevents";

		/// <summary>
		/// Gives the user's event a new revision, as POST raise does; the default user is the one of the requests without
		/// credentials.
		/// </summary>
		public void Raise(string eventName, string userId = "")
		{
			Dictionary<string, Guid> events;
			if (!m_events.TryGetValue(userId, out events))
				m_events.Add(userId, events = new Dictionary<string, Guid>(StringComparer.Ordinal));
			events[eventName] = Guid.NewGuid();
		}

		public override ServiceResult Handle(ServiceRequest r)
		{
			if (r.Is("GET", "events"))
			{
				Dictionary<string, Guid> events;
				m_events.TryGetValue(r.UserName ?? "", out events);
				UserEventsDto dto = new UserEventsDto
				{
					Events = new Sytato.Utility.ReadOnlyDictionary<string, UserEventValueDto>((events ?? new Dictionary<string, Guid>()).OrderBy(x => x.Key, StringComparer.Ordinal)
						.ToDictionary(x => x.Key, x => new UserEventValueDto { Revision = x.Value })),
				};
				string eTag = ServiceResult.CreateETag(dto);
				if (r.Headers["If-None-Match"] == eTag)
					return ServiceResult.Empty(HttpStatusCode.NotModified).WithHeader("ETag", eTag);
				return ServiceResult.Ok(dto).WithHeader("ETag", eTag);
			}
			if (r.Is("POST", "raise"))
			{
				UserEventsToRaiseDto request = r.ReadJson<UserEventsToRaiseDto>();
				if (request?.UserIds == null || request.EventNames == null)
					throw new BadRequestException("userIds and eventNames are required.");
				foreach (string userId in request.UserIds)
				{
					foreach (string eventName in request.EventNames)
						Raise(eventName, userId);
				}
				return ServiceResult.NoContent();
			}
			return null;
		}

		readonly Dictionary<string, Dictionary<string, Guid>> m_events = new Dictionary<string, Dictionary<string, Guid>>(StringComparer.Ordinal);
	}
}
