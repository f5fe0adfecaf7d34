/*
 * Runs the user-events client against an in-process host. Each client signs in with the user id as
 * its credential user name and an empty password. GetEvents returns an ETag; passing that ETag
 * back gives NotModified until events are raised for that user. Raising an event gives it a new
 * revision Guid.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Lorvinix.UserEvents.Client;
using Lorvinix.UserEvents.Contracts.Json;
using Services;
using Sytato.Utility.Net;
using Xunit;

namespace Clients.Tests
{
	public sealed class UserEventServiceClientTests : IDisposable
	{
		public UserEventServiceClientTests()
		{
			m_host = ServiceHost.Start();
		}

		public void Dispose()
		{
			m_host.Stop();
		}

		[Fact]
		public void EventsAreFetchedNotModifiedRaisedAndFetchedChanged()
		{
			UserEventServiceClient client = CreateClient("u1");
			// Before anything is raised, u1 has no events but still gets an ETag.
			UserEventServiceClient.GetEventsResponse first = client.GetEvents();
			Assert.Empty(first.OK.Events);
			Assert.NotNull(first.ETag);
			Assert.True(client.GetEvents(first.ETag).NotModified);

			UserEventsToRaiseDto raise = new UserEventsToRaiseDto { UserIds = new ReadOnlyCollection<string>(new[] { "u1", "u2" }), EventNames = new ReadOnlyCollection<string>(new[] { "notes" }) };
			// The event is raised for u1 and u2. u1's fetch with the old ETag then returns OK with
			// a new ETag.
			Assert.True(client.RaiseEvents(raise).NoContent);
			UserEventServiceClient.GetEventsResponse second = client.GetEvents(first.ETag);
			Guid revision = second.OK.Events["notes"].Revision;
			Assert.NotEqual(first.ETag, second.ETag);
			// u2 sees "notes" through its own credentials; u3 was not in UserIds and sees nothing.
			Assert.Equal(new[] { "notes" }, CreateClient("u2").GetEvents().OK.Events.Select(x => x.Key));
			Assert.Empty(CreateClient("u3").GetEvents().OK.Events);

			client.RaiseEvents(raise);
			// Raising the same event again replaces its revision Guid.
			Assert.NotEqual(revision, client.GetEvents(second.ETag).OK.Events["notes"].Revision);
		}

		[Fact]
		public void RaisingWithoutUserIdsIsARefusedRequest()
		{
			// the service refuses the body with 400, a status that RaiseEventsResponse does not handle
			Assert.Throws<WebServiceException>(() => CreateClient("u1").RaiseEvents(new UserEventsToRaiseDto()));
		}

		private UserEventServiceClient CreateClient(string userId)
		{
			// A null userId would send no credentials; every caller here passes a user id.
			WebServiceRequestSettings requestSettings = new WebServiceRequestSettings { Credentials = userId == null ? null : new NetworkCredential(userId, "") };
			return new UserEventServiceClient(m_host.GetServiceUri("userevents"), new UserEventServiceClientSettings { RequestSettings = requestSettings });
		}

		readonly ServiceHost m_host;
	}
}
