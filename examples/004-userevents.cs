// 004: fetch a user's events, fetch again with the ETag, raise an event and fetch the change, through the user events
// client, against the stand-in services (started first with: mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using System.Collections.ObjectModel;
using System.Net;
using Lorvinix.UserEvents.Client;
using Lorvinix.UserEvents.Contracts.Json;
using Sytato.Utility.Net;

var settings = new UserEventServiceClientSettings { RequestSettings = new WebServiceRequestSettings { Credentials = new NetworkCredential("user1", "") } };
var client = new UserEventServiceClient(new Uri("http://127.0.0.1:8642/userevents/"), settings);
var first = client.GetEvents();
Console.WriteLine("{0} event(s), ETag {1}; again with it: not modified = {2}", first.OK.Events.Count(), first.ETag, client.GetEvents(first.ETag).NotModified);
var raised = client.RaiseEvents(new UserEventsToRaiseDto { UserIds = new ReadOnlyCollection<string>(new[] { "user1" }), EventNames = new ReadOnlyCollection<string>(new[] { "notes" }) });
Console.WriteLine("raised \"notes\" for user1: {0}", raised.NoContent);
var changed = client.GetEvents(first.ETag);
foreach (var userEvent in changed.OK.Events)
	Console.WriteLine("changed, ETag {0}: {1} at revision {2}", changed.ETag, userEvent.Key, userEvent.Value.Revision);
