// 014: list shared documents, rename one (a long operation followed to its result) and publish it, against the
// stand-in services (started first with: SERVICES_SEED=examples/seed mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using Lorvinix.DocumentSharing.Client;
using Sytato.Utility.Json.Web;

// Lists the shared documents by title, takes the first document of kind "notes", renames it, then
// publishes it to one group. The rename returns an accepted response with a location to poll.
// ProcessAsyncResponse follows it with a 5000 ms wait and a 100 ms delay, and then the document is
// fetched again to show its new revision and title.
var client = new DocumentSharingClient(new Uri("http://127.0.0.1:8642/documentsharing/"), new JsonWebServiceClientSettings());
foreach (var listed in client.ListDocuments(order: "title").Ok.Documents)
	Console.WriteLine("{0} rev {1}: {2}", listed.DocumentId.ToString("N"), listed.RevisionNumber, listed.Title);
var document = client.ListDocuments(kinds: "notes").Ok.Documents.First();
var pending = client.Rename(document.DocumentId, document.RevisionNumber, "Sermon notes: the sower");
Console.WriteLine("rename accepted: {0}, poll {1}", pending.Accepted, pending.Location);
var done = client.ProcessAsyncResponse(pending, millisecondsToWait: 5000, millisecondsToDelay: 100);
var renamed = client.GetDocument(document.DocumentId).Ok;
Console.WriteLine("renamed: {0}; now rev {1}: {2}", done.NoContent, renamed.RevisionNumber, renamed.Title);
var published = client.UpdatePublication(document.DocumentId, new[] { "group-12" });
// UpdatePublication can answer with either Created or Ok, and whichever is set is used.
var publication = published.Created ?? published.Ok;
Console.WriteLine("published to {0} as \"{1}\"", publication.Groups.Single().GroupId, publication.Title);
