// 016: segments read in a resource are merged, saved and submitted to the stand-in's tracking service, then read
// back from it (stand-in started first with: mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using System.Net;
using Lorvinix.ResourceViewTracking.Client;
using Lorvinix.ResourceViewTracking.Client.InMemory;
using Lorvinix.ResourceViewTracking.Client.WebService;
using Sytato.Utility.Json.Web;

var client = new ResourceViewTrackingWebServiceClient(new Uri("http://127.0.0.1:8642/tracking/"), new JsonWebServiceClientSettings());
var tracker = new ResourceViewTracker(new InMemoryResourceViewTrackerClientRepository(), new WebServiceResourceViewTrackerClientService(client));
var book = tracker.GetTrackerForSource(new TrackedSourceInfo("user1", "example", "csharp")).GetTrackerForResource(new TrackedResourceInfo("LLS:BOOK", "2024-01-01"));
var start = DateTimeOffset.UtcNow.AddMinutes(-5);
book.MarkSegmentAsRead(new TrackedSegmentInfo(0, 100, start));
book.MarkSegmentAsRead(new TrackedSegmentInfo(105, 50, start.AddSeconds(20)));
book.MarkSegmentAsRead(new TrackedSegmentInfo(900, 40, start.AddSeconds(30)));
tracker.Start();
tracker.Stop();
while (tracker.IsRunning)
	System.Threading.Thread.Sleep(50);
tracker.Dispose();
Console.WriteLine(new WebClient().DownloadString("http://127.0.0.1:8642/tracking/submitted"));
