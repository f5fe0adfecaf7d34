/*
 * Runs the document-sharing client against an in-process host seeded with two documents for user
 * "u1". One is a notes-kind document that allows publication and collaboration and carries
 * metadata; the other is a list-kind document that allows neither. The service's 50 ms
 * OperationDelay makes mutating calls come back Accepted with a Location. Process polls those
 * responses until the final result arrives, and the tests read that result. Revision numbers
 * passed to Rename, Delete and the collaboration calls must match the document's current revision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvinix.DocumentSharing.Client;
using Lorvinix.DocumentSharing.Contracts;
using Newtonsoft.Json.Linq;
using Services;
using Services.DocumentSharing;
using Sytato.Utility.Json.Web;
using Xunit;

namespace Clients.Tests
{
	public sealed class DocumentSharingClientTests : IDisposable
	{
		public DocumentSharingClientTests()
		{
			m_host = ServiceHost.Start();
			DocumentSharingService service = m_host.Services.OfType<DocumentSharingService>().Single();
			// With this delay the rename below comes back Accepted, and polling every 20 ms takes
			// a few rounds before the operation finishes.
			service.OperationDelay = TimeSpan.FromMilliseconds(50);
			// m_notesId and m_listId are field initializers, so they already hold their Guids when
			// this constructor body runs.
			service.Seed(new DocumentSharingSeed { UserId = "u1", Documents = new List<DocumentDto> { NewDocument(m_notesId, "Notes", true), NewDocument(m_listId, "List", false) } });
			m_client = new DocumentSharingClient(m_host.GetServiceUri("documentsharing"), new JsonWebServiceClientSettings());
		}

		public void Dispose()
		{
			m_host.Stop();
		}

		[Fact]
		public void DocumentsAreListedReadRenamedDuplicatedDeletedAndUndeleted()
		{
			// Ordering by "title" puts "List" before "Notes". Filtering by kind "notes" leaves
			// only the notes document, and a negative offset is refused.
			Assert.Equal(new[] { "List", "Notes" }, m_client.ListDocuments(order: "title").Ok.Documents.Select(x => x.Title));
			Assert.Equal(m_notesId, m_client.ListDocuments(kinds: "notes").Ok.Documents.Single().DocumentId);
			Assert.True(m_client.ListDocuments(offset: -1).BadRequest);
			// Metadata is left out unless includeMetadata is set; with it, the seeded JSON object
			// comes back.
			Assert.Null(m_client.GetDocument(m_notesId).Ok.Metadata);
			Assert.Equal("Mk 4", (string) m_client.GetDocument(m_notesId, includeMetadata: true).Ok.Metadata["passage"]);

			// a long operation is accepted with a root-relative Location, polled until it has its result
			DocumentSharingClient.NoContentAsyncResponse accepted = m_client.Rename(m_notesId, 1, "Sower");
			Assert.Equal(new object[] { true, true }, new object[] { accepted.Accepted, accepted.Location.StartsWith("/documentsharing/", StringComparison.Ordinal) });
			// The same accepted response is processed a second time on the next line and still
			// reports NoContent.
			Assert.True(m_client.ProcessAsyncResponse(accepted, millisecondsToDelay: 20).NoContent);
			Assert.True(Process(accepted).NoContent);
			// The rename moved the document from revision 1 to 2.
			Assert.Equal(new object[] { "Sower", 2L }, new object[] { m_client.GetDocument(m_notesId).Ok.Title, m_client.GetDocument(m_notesId).Ok.RevisionNumber });
			// Revision 1 is now stale, so this rename ends in Conflict, which is only known after
			// polling.
			Assert.True(Process(m_client.Rename(m_notesId, 1, "Stale")).Conflict);
			// An unknown document is reported NotFound at once, with no polling.
			Assert.True(m_client.Rename(Guid.NewGuid(), 1, "None").NotFound);

			Guid? duplicateId = Process(m_client.Duplicate(m_notesId, "Copy of Sower")).Created.DocumentId;
			Assert.Equal("Copy of Sower", m_client.GetDocument(duplicateId.Value).Ok.Title);

			// The delete uses revision 1. Undelete then passes revision 2, the revision the list
			// document has after being deleted.
			Assert.True(Process(m_client.Delete(m_listId, 1)).NoContent);
			Assert.True(m_client.GetDocument(m_listId).NotFound);
			Assert.Equal(m_listId, m_client.ListDeletedDocuments().Ok.Documents.Single().DocumentId);
			Assert.True(Process(m_client.Undelete(m_listId, 2)).NoContent);
			Assert.True(m_client.GetDeletedDocument(m_listId).NotFound);
		}

		[Fact]
		public void DocumentsArePublishedCopiedAndCollaboratedOn()
		{
			// The list kind has AllowPublication false, so publishing is MethodNotAllowed. Copying
			// the notes document fails while it is still unpublished.
			Assert.True(m_client.UpdatePublication(m_listId, new[] { "g1" }).MethodNotAllowed);
			Assert.True(m_client.Copy(m_notesId).BadRequest);
			Assert.Equal("g1", m_client.UpdatePublication(m_notesId, new[] { "g1" }).Created.Groups.Single().GroupId);
			// The first publication answers Created; changing the groups of an existing
			// publication answers Ok.
			Assert.Equal(2, m_client.UpdatePublication(m_notesId, new[] { "g1", "g2" }).Ok.Groups.Count);
			Process(m_client.Rename(m_notesId, 1, "Sower"));
			Assert.True(m_client.GetDocument(m_notesId).Ok.Publication.IsOutdated);
			// Array elements are evaluated left to right, so Republish runs before GetDocument,
			// and the title check sees the republished "Sower".
			Assert.Equal(new object[] { false, "Sower" }, new object[] { m_client.Republish(m_notesId).Ok.IsOutdated, m_client.GetDocument(m_notesId).Ok.Publication.Title });
			Guid? copyId = m_client.Copy(m_notesId).Created.DocumentId;
			// A second Copy returns the existing copy (Ok with the same id) instead of creating
			// another.
			Assert.Equal(copyId, m_client.Copy(m_notesId).Ok.DocumentId);
			Assert.Equal(m_notesId, m_client.GetDocument(copyId.Value).Ok.Copy.Source.DocumentId);

			Assert.True(Process(m_client.StartCollaboration(m_notesId, 2, "g3")).NoContent);
			Assert.Equal(m_notesId, m_client.ListDocuments(groupId: "g3").Ok.Documents.Single().DocumentId);
			// Deleting is MethodNotAllowed while the document is in a collaboration.
			Assert.True(Process(m_client.Delete(m_notesId, 3)).MethodNotAllowed);
			Guid? disconnectedCopyId = Process(m_client.Disconnect(m_notesId, copy: true)).Created.DocumentId;
			Assert.NotNull(m_client.GetDocument(disconnectedCopyId.Value).Ok);
			// Once disconnected, a second Disconnect is a BadRequest; Connect then rejoins.
			Assert.True(Process(m_client.Disconnect(m_notesId)).BadRequest);
			Assert.True(Process(m_client.Connect(m_notesId)).NoContent);
			Assert.Equal(m_notesId, Process(m_client.EndCollaboration(m_notesId, 3)).Ok.DocumentId);
			// After EndCollaboration there is nothing to connect to, so Connect ends in Conflict.
			Assert.True(Process(m_client.Connect(m_notesId)).Conflict);
		}

		[Fact]
		public void ProcessingNoResponseIsAnArgumentNullException()
		{
			// The type argument is given explicitly because a null argument leaves nothing to
			// infer it from.
			Assert.Throws<ArgumentNullException>(() => m_client.ProcessAsyncResponse<DocumentSharingClient.NoContentAsyncResponse>(null, 1000));
		}

		/// <summary>
		/// Generic so the caller keeps its concrete response type. It waits up to 5000 ms and polls
		/// every 20 ms.
		/// </summary>
		private T Process<T>(T response) where T : DocumentSharingClient.AsyncResponse
		{
			return m_client.ProcessAsyncResponse(response, millisecondsToWait: 5000, millisecondsToDelay: 20);
		}

		/// <summary>
		/// isNotes picks the notes kind, with publication, collaboration and a metadata object, or
		/// the list kind, with none of them and null metadata. Each document starts at revision 1.
		/// </summary>
		private static DocumentDto NewDocument(Guid id, string title, bool isNotes)
		{
			return new DocumentDto
			{
				DocumentId = id,
				RevisionNumber = 1,
				ModifiedDate = DateTimeOffset.UtcNow,
				Title = title,
				Kind = new DocumentKindDto { Name = isNotes ? "notes" : "list", AllowPublication = isNotes, AllowCollaboration = isNotes },
				Metadata = isNotes ? JObject.Parse("{\"passage\":\"Mk 4\"}") : null,
			};
		}

		readonly Guid m_notesId = Guid.NewGuid();
		readonly Guid m_listId = Guid.NewGuid();
		readonly ServiceHost m_host;
		readonly DocumentSharingClient m_client;
	}
}
