/*
 * Tests two areas. The first test starts a host and sends item revisions through the notes,
 * clippings and bibliography clients, reading each back by id and revision. The second works
 * through typed preference wrappers over one PreferencesManager kept in a unique temporary folder.
 * Each test releases its resources in a finally block, so a failed assertion still stops the host
 * or deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorvinix.Documents.Contracts.Bibliography;
using Lorvinix.Documents.Contracts.ClippingsDocs;
using Lorvinix.Documents.Contracts.Highlighting;
using Lorvinix.Documents.Contracts.ItemRevisions;
using Lorvinix.Documents.Contracts.NotesDocs;
using Lorvinix.Documents.Contracts.Panels;
using Lorvinix.Documents.Contracts.ReferenceRangePreferences;
using Lorvinix.Preferences;
using Services;
using Sytato.Utility;
using Sytato.Utility.Net;
using Xunit;

namespace Documents.Tests
{
	public class ClientsAndPreferencesTests
	{
		[Fact]
		public void ClientsGetAndCreateItemRevisions()
		{
			// The class has no fixture, so the host is started here and stopped in finally.
			ServiceHost host = ServiceHost.Start();
			try
			{
				var notes = new NotesServiceClient(host.GetServiceUri("documents/notes"), null);
				var note = new NotesItemRevisionData { Id = Guid.NewGuid(), Revision = Guid.NewGuid(), Content = "Note", Color = new Color32(255, 1, 2, 3), CreatedDate = DateTimeOffset.Now, ModifiedDate = DateTimeOffset.Now };
				// The clients differ in response shape: notes reports OK as a bool, clippings and
				// bibliography report NoContent, and bibliography reads results through Ok.
				Assert.True(notes.CreateNotesItems(new CreateNotesItemsRequest { Items = new[] { note } }).OK);
				// GetRevisionId gives the id and revision pair used to ask for the item back, and
				// IsEquivalentTo compares the returned item with the one sent.
				NotesItemRevisionData gotNote = notes.GetNotesItems(new GetNotesItemsRequest { Items = new[] { note.GetRevisionId() } }).OK.Items.Single();
				Assert.True(gotNote.IsEquivalentTo(note));

				var clippings = new ClippingsServiceClient(host.GetServiceUri("documents/clippings"), null);
				var clipping = new ClippingsItemRevisionData { Id = Guid.NewGuid(), Revision = Guid.NewGuid(), Content = "Clip", ResourceId = "LLS:1" };
				Assert.True(clippings.CreateClippingsItems(new CreateClippingsItemsRequest { Items = new[] { clipping } }, null).NoContent);
				Assert.True(clippings.GetClippingsItems(new GetClippingsItemsRequest { Items = new[] { clipping.GetRevisionId() } }, null).OK.Items.Single().IsEquivalentTo(clipping));

				var bibliography = new BibliographyItemRevisionsClient(host.GetServiceUri("documents/bibliography"), null);
				var entry = new BibliographyItemRevisionData { Id = Guid.NewGuid(), Revision = Guid.NewGuid(), DocumentId = "Document:Bibliography:1" };
				Assert.True(bibliography.CreateItemRevisions(new CreateItemRevisionsRequest<BibliographyItemRevisionData> { Items = new[] { entry } }, null).NoContent);
				Assert.Equal(entry.Id, bibliography.GetItemRevisions(new GetItemRevisionsRequest { Items = new[] { entry.GetRevisionId() } }, null).Ok.Items.Single().Id);

				// a revision the service doesn't have is an error unless partial results are allowed
				var missing = new[] { new ItemRevisionId { Id = Guid.NewGuid(), Revision = Guid.NewGuid() } };
				// Without AllowPartial, the unknown revision surfaces as a thrown
				// WebServiceException rather than a status on the response.
				Assert.Throws<WebServiceException>(() => bibliography.GetItemRevisions(new GetItemRevisionsRequest { Items = missing }, null));
				Assert.Empty(bibliography.GetItemRevisions(new GetItemRevisionsRequest { Items = missing, AllowPartial = true }, null).Ok.Items);
			}
			finally
			{
				host.Stop();
			}
		}

		[Fact]
		public void TypedPreferencesReadAndWrite()
		{
			// The Guid in "N" form makes the folder name unique for each run.
			string folder = Path.Combine(Path.GetTempPath(), "Documents.Tests." + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				// The using block disposes the manager before the finally block deletes the
				// folder.
				using (var manager = new PreferencesManager(folder))
				{
					var highlighting = new HighlightingPreferences(manager.Preferences);
					highlighting.GetPaletteDestination("Blue").SetValue("notes");
					highlighting.GetKeyToStyleIdDictionaryPreference().SetValue(new Dictionary<string, string> { { "Ctrl+1", "style1" } }.AsReadOnly());
					Assert.Equal("notes", highlighting.GetPaletteDestination("Blue").GetValue());
					// A palette colour whose destination was never set reads back as null.
					Assert.Null(highlighting.GetPaletteDestination("Red").GetValue());
					Assert.Equal("style1", highlighting.GetKeyToStyleIdDictionaryPreference().GetValue()["Ctrl+1"]);

					var ranges = new ReferenceRangePreferences(manager.Preferences).UserDefinedReferenceRanges;
					ranges.SetValue(new[] { new UserDefinedReferenceRange { Title = "Gospels", References = new[] { "Bible.Mt1-Jn21" }.ToReadOnlyCollection() } }.ToReadOnlyCollection());
					Assert.Equal("Bible.Mt1-Jn21", ranges.GetValue().Single().References.Single());

					// Panel preferences are keyed by panel name. Their settings are built with
					// ParametersDictionaryBuilder and stored as the dictionary it produces.
					var panel = new PanelPreferences(manager.Preferences, "Notes");
					var settings = new ParametersDictionaryBuilder();
					settings.Add("Zoom", "1.5");
					panel.Settings.SetValue(settings.ToParametersDictionary());
					Assert.Equal("1.5", panel.Settings.GetValue()["Zoom"]);
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
