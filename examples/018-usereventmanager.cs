// 018: the user event manager polls the stand-in's user events, stores their revisions in its database and reports
// the events that changed (stand-in started first with: mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using Lorvinix.UserEvents.Client;
using Lorvinix.UserEvents.Contracts.Json;
using Lorvinix.UserEvents.Manager;
using Sytato.Utility.Net;

// Builds a client that sends user2's credentials and a user event manager over a new temp folder,
// and prints each Updated report with its success flag and changed events. One update runs before
// the "preferences" event is raised for user2, and two run after it. The stored revision of
// "preferences" is read at the end, before the using block disposes the manager.
var settings = new UserEventServiceClientSettings { RequestSettings = new WebServiceRequestSettings { Credentials = new NetworkCredential("user2", "") } };
var client = new UserEventServiceClient(new Uri("http://127.0.0.1:8642/userevents/"), settings);
var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "usereventmanager-example-" + Guid.NewGuid().ToString("N"))).FullName;
using (var manager = new UserEventManager(folder, client))
{
	// The handler is attached before the first Update, so that update's report is printed too.
	manager.Updated += (sender, e) => Console.WriteLine("updated (succeeded {0}), changed: [{1}]", e.Value.Succeeded, string.Join(", ", e.Value.ChangedEvents));
	var updates = new List<UserEventManagerUpdate>();
	updates.Add(manager.Update());
	// The raise goes through the same client the manager polls with.
	var raised = client.RaiseEvents(new UserEventsToRaiseDto { UserIds = new ReadOnlyCollection<string>(new[] { "user2" }), EventNames = new ReadOnlyCollection<string>(new[] { "preferences" }) });
	Console.WriteLine("raised \"preferences\" for user2: {0}", raised.NoContent);
	updates.Add(manager.Update());
	updates.Add(manager.Update());
	Console.WriteLine("stored revision of \"preferences\": {0}", manager.GetEventRevision("preferences"));
}
