/*
 * Tests ResourceViewTracker, which collects read segments per source and resource, saves them to a
 * client repository and submits them to a service. The first test uses an in-memory repository and
 * service to show nearby segments merging, records held while offline, and the delay added by
 * TrackedSegmentFilter. The second goes through the web service client to show records grouped by
 * source and resource, and saved records kept when submission fails.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lorvinix.ResourceViewTracking.Client;
using Lorvinix.ResourceViewTracking.Client.InMemory;
using Lorvinix.ResourceViewTracking.Client.WebService;
using Lorvinix.ResourceViewTracking.Contracts;
using Services;
using Services.Tracking;
using Sytato.Utility.Json.Web;
using Xunit;
using static Sync.Tests.TestUtility;

namespace Sync.Tests
{
	public sealed class TrackingTests
	{
		static readonly DateTimeOffset s_tenMinutesAgo = DateTimeOffset.UtcNow.AddMinutes(-10);

		static TrackedSegmentInfo Segment(int offset, int length, int seconds = 0) => new TrackedSegmentInfo(offset, length, s_tenMinutesAgo.AddSeconds(seconds));

		static string Segments(System.Collections.Generic.IEnumerable<TrackedRecord> records) =>
			string.Join(",", records.Select(x => x.Resource.Id + ":" + x.Segment.Offset + "+" + x.Segment.Length).OrderBy(x => x, StringComparer.Ordinal));

		[Fact]
		public void TrackerMergesSavesAndSubmitsSegmentsAndKeepsThemWhileOffline()
		{
			var repository = new InMemoryResourceViewTrackerClientRepository();
			var service = new InMemoryResourceViewTrackerClientService();
			using (var tracker = new ResourceViewTracker(repository, service))
			{
				ResourceViewTrackerForResource book = tracker.GetTrackerForSource(new TrackedSourceInfo("user1", "app", "agent")).GetTrackerForResource(new TrackedResourceInfo("book", "1"));
				book.MarkSegmentAsRead(Segment(0, 10));
				// The segments 0+10 and 15+5, read five seconds apart, merge into 0+20 as the
				// later assert shows. The segment 100+5 lies far off in offset and 30+5 far off in
				// time, so both stay separate.
				book.MarkSegmentAsRead(Segment(15, 5, 5));
				book.MarkSegmentAsRead(Segment(100, 5, 6));
				book.MarkSegmentAsRead(Segment(30, 5, 120));
				tracker.IsOffline = true;
				tracker.Start();
				// Start may be called only once per tracker; a second call throws.
				Assert.Throws<InvalidOperationException>(() => tracker.Start());
				tracker.SubmitNow();
				// While offline, SubmitNow leaves the three merged records in the repository and
				// sends nothing to the service.
				WaitFor(() => repository.GetRecordsToSubmit(10).Records.Count == 3);
				Assert.Empty(service.GetSubmittedRecords());

				tracker.IsOffline = false;
				tracker.SubmitNow();
				WaitFor(() => service.GetSubmittedRecords().Count == 3);
				Assert.Equal("book:0+20,book:100+5,book:30+5", Segments(service.GetSubmittedRecords()));

				using (var filter = new TrackedSegmentFilter(book))
				{
					// A segment marked through the filter is not pending at once; it shows up only
					// after a delay.
					filter.MarkSegmentAsRead(new TrackedSegmentInfo(200, 10));
					Assert.Empty(tracker.GetPendingRecords());
					WaitFor(() => tracker.GetPendingRecords().Count == 1);
				}
				// Stop submits the record still pending, bringing the service total to four.
				tracker.Stop();
				WaitFor(() => service.GetSubmittedRecords().Count == 4);
			}
		}

		[Fact]
		public void WebServiceSubmitsRecordsGroupedAndAFailingServiceKeepsThem()
		{
			var tracking = new ResourceViewTrackingService();
			using (ServiceHost host = ServiceHost.Start(SyncTests.FreePort(), new Service[] { tracking }))
			{
				var client = new ResourceViewTrackingWebServiceClient(host.GetServiceUri("tracking"), new JsonWebServiceClientSettings());
				var repository = new InMemoryResourceViewTrackerClientRepository();
				var user1 = new TrackedSourceInfo("user1", "app", "agent");
				var user2 = new TrackedSourceInfo("user2", "app", "agent 2");
				var book = new TrackedResourceInfo("book", "1");
				var article = new TrackedResourceInfo("article", "2");
				repository.AddRecordsToSubmit(new[] { new TrackedRecord(user1, book, Segment(0, 10)), new TrackedRecord(user1, book, Segment(50, 10)), new TrackedRecord(user1, article, Segment(0, 5)), new TrackedRecord(user2, book, Segment(0, 3)) });
				using (var tracker = new ResourceViewTracker(repository, new WebServiceResourceViewTrackerClientService(client)))
				{
					tracker.SubmitSavedRecords();
					// One submission groups the four records by source: user1 has book with two
					// segments and article with one, and user2 has the remaining book segment.
					TrackedSourceDto first = tracking.Submitted.Single().Sources.Single(x => x.UserId == "user1");
					Assert.Equal(2, tracking.Submitted.Single().Sources.Count);
					Assert.Equal(new[] { 2, 1 }, first.Resources.OrderBy(x => x.Id == "article").Select(x => x.Segments.Count));
					Assert.Empty(repository.GetRecordsToSubmit(10).Records);

					// 1001 records are saved and then the host is stopped, so submission fails.
					// The call must return within 20 seconds, and every record stays in the
					// repository.
					repository.AddRecordsToSubmit(Enumerable.Range(0, 1001).Select(x => new TrackedRecord(user2, article, Segment(x, 1))));
					host.Stop();
					Assert.True(Task.Run(() => tracker.SubmitSavedRecords()).Wait(20000));
					Assert.True(repository.GetRecordsToSubmit(2000).Records.Count == 1001);
				}
			}
		}
	}
}
