/*
 * Checks sync item types. RoundTrip writes an item to JSON with the type's output settings and
 * reads it back with its input settings. CheckItem validates the item, then requires both a clone
 * and the round-tripped copy to be equivalent to it. The other tests cover equivalence, three-way
 * merges through MergeChanges, and patches. A patch is made from two revisions, sent through JSON,
 * and applied to the earlier revision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvinix.Documents.Contracts.CodeDocs;
using Lorvinix.Documents.Contracts.CustomResourceMetadata;
using Lorvinix.Documents.Contracts.Favorites;
using Lorvinix.Documents.Contracts.Handouts;
using Lorvinix.Documents.Contracts.MobileResources;
using Lorvinix.Documents.Contracts.NotesDocs;
using Lorvinix.Documents.Contracts.PrayerLists;
using Lorvinix.Documents.Contracts.ReadingProgress;
using Lorvinix.Documents.Contracts.WordLists;
using Lorvinix.Sync;
using Lorvinix.Sync.Patch;
using Sytato.Utility;
using Sytato.Utility.Json;
using Xunit;

namespace Documents.Tests
{
	public class ItemsTests
	{
		static T RoundTrip<T>(T item) where T : SyncItem, new()
		{
			string json = JsonUtility.ToJson(item, SyncJsonUtility.CreateOutputSettings<T>());
			return JsonUtility.FromJson<T>(json, SyncJsonUtility.CreateInputSettings<T>());
		}

		/// <summary>
		/// Validation runs first so an invalid item fails before any comparison. A failed
		/// round-trip check reports the item's JSON as its message.
		/// </summary>
		static void CheckItem<T>(T item) where T : SyncItem, new()
		{
			item.Validate();
			Assert.True(item.Clone().IsEquivalentTo(item));
			T back = RoundTrip(item);
			Assert.True(back.IsEquivalentTo(item), JsonUtility.ToJson(item));
			back.Validate();
		}

		[Fact]
		public void ItemsValidateCloneCompareAndRoundTrip()
		{
			Guid guid = Guid.NewGuid();
			var favorite = new FavoritesSyncItem { Id = FavoritesSyncItem.ConvertGuidToId(guid), Rank = 5, Title = "Psalms", ResourceId = "LLS:1.0.30", RevisionNumber = 3, ModifiedDate = DateTimeOffset.Now };
			// ConvertGuidToId and ConvertIdToGuid must reverse each other.
			Assert.Equal(guid, FavoritesSyncItem.ConvertIdToGuid(favorite.Id));
			CheckItem(favorite);
			CheckItem(new NotesDocumentSyncItem { Id = NotesDocumentSyncItem.ConvertIdToString(guid), Title = "Notes", CreatedDate = new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.FromHours(-5)),
				Items = new[] { new NotesItemRevisionId { Id = Guid.NewGuid(), Revision = Guid.NewGuid() } }.ToReadOnlyCollection() });
			CheckItem(new CustomResourceMetadataSyncItem { Id = "LLS:1.0.30", Rating = 4, Tags = new[] { "a", "b" }.ToReadOnlyCollection() });
			CheckItem(new CodeDocumentSyncItem { Id = CodeDocumentSyncItem.ConvertIdToString(guid), Title = "Code", Code = new[] { "x", "y" }.ToReadOnlyCollection() });

			// clones keep what their copy constructors copy
			var handout = new HandoutSyncItem { Id = HandoutSyncItem.ConvertGuidToId(guid), Title = "H", Xml = "<x/>", References = new[] { "Bible.Jn3.16" }.ToReadOnlyCollection() };
			CheckItem(handout);
			Assert.Equal(handout.References, handout.Clone().References);
			var app = new DeviceAppSyncItem { Id = "LLS:APP", RevisionNumber = 2 };
			Assert.Equal(2, app.Clone().RevisionNumber);
			var session = new MemorySessionSyncItem { Id = MemorySessionSyncItem.ConvertGuidToId(guid), RevisionNumber = 7, ListId = guid, ListModifiedDate = DateTimeOffset.Now,
				StartDate = DateTimeOffset.Now, EndDate = DateTimeOffset.Now, DrilledEntryCount = 1 };
			CheckItem(session);
			Assert.Equal(session.Id, session.Clone().Id);
			Assert.Equal(7, session.Clone().RevisionNumber);
			var progress = new ReadingProgressSyncItem { Id = "p", Ranges = new[] { new ReadingProgressRange { StartPosition = 1, EndPosition = 5 } }.ToReadOnlyCollection() };
			// Changing the clone's range leaves the original at 5, so cloning copies the ranges
			// rather than sharing them.
			progress.Clone().Ranges[0].EndPosition = 9;
			Assert.Equal(5, progress.Ranges[0].EndPosition);

			// an invalid item is refused
			Assert.Throws<SyncItemException>(() => new FavoritesSyncItem { Id = favorite.Id, Rank = 0 }.Validate());
		}

		[Fact]
		public void EquivalenceRules()
		{
			var entry = new WordListEntry { LemmaText = "logos" };
			var one = new WordListSyncItem { Id = "w", Title = "W", Entries = new Dictionary<Guid, WordListEntry> { { Guid.NewGuid(), entry } }.AsReadOnly() };
			var two = (WordListSyncItem) one.Clone();
			two.Entries = one.Entries.Concat(new[] { new KeyValuePair<Guid, WordListEntry>(Guid.NewGuid(), entry) }).ToDictionary().AsReadOnly();
			Assert.False(one.IsEquivalentTo(two));
			Assert.False(two.IsEquivalentTo(one));
			// An item with no entries is not equivalent to one that has entries, even with the
			// same Id and Title.
			Assert.False(new WordListSyncItem { Id = "w", Title = "W" }.IsEquivalentTo(one));

			var progress = new ReadingProgressSyncItem { Id = "p" };
			// Items of different types are never equivalent, even with the same Id.
			Assert.False(progress.IsEquivalentTo(new FavoritesSyncItem { Id = "p" }));
		}

		[Fact]
		public void MergeChangesCombinesTwoEdits()
		{
			// Older and Newer each edit the Original. A field changed on one side only is taken
			// from that side: Title "B" comes from older, Rank 2 and ResourceId "LLS:2" come from
			// newer, and Command stays "open".
			var original = new FavoritesSyncItem { Id = "f", Rank = 1, Title = "A", Command = "open", ResourceId = "LLS:1" };
			var older = original.Clone();
			older.Title = "B";
			var newer = original.Clone();
			newer.Rank = 2;
			newer.ResourceId = "LLS:2";
			var merged = FavoritesSyncItem.MergeChanges(new MergeTriple<FavoritesSyncItem> { Original = original, Older = older, Newer = newer });
			// 2L matches Rank's type; in the boxed object comparison an int 2 would not equal it.
			Assert.Equal(new object[] { "B", 2L, "open", "LLS:2" }, new object[] { merged.Title, merged.Rank, merged.Command, merged.ResourceId });

			var tags = new CustomResourceMetadataSyncItem { Id = "LLS:1", Tags = new[] { "a", "b" }.ToReadOnlyCollection() };
			var tagsOlder = tags.Clone();
			tagsOlder.Tags = new[] { "a", "c" }.ToReadOnlyCollection();
			var tagsNewer = tags.Clone();
			tagsNewer.Tags = new[] { "a", "b", "d" }.ToReadOnlyCollection();
			tagsNewer.Rating = 3;
			// Older drops "b" and adds "c"; newer adds "d" and sets Rating. The merge keeps "b"
			// removed and both additions, giving {a, c, d}. Tag order is not fixed, hence the
			// sort.
			var mergedTags = CustomResourceMetadataSyncItem.MergeChanges(new MergeTriple<CustomResourceMetadataSyncItem> { Original = tags, Older = tagsOlder, Newer = tagsNewer });
			Assert.Equal(new[] { "a", "c", "d" }, mergedTags.Tags.OrderBy(x => x));
			Assert.Equal(3, mergedTags.Rating);

			Guid kept = Guid.NewGuid(), addedOlder = Guid.NewGuid(), addedNewer = Guid.NewGuid();
			var list = new PrayerListSyncItem { Id = "l", Title = "List", Prayers = new Dictionary<Guid, Prayer> { { kept, new Prayer { Title = "p" } } }.AsReadOnly() };
			var listOlder = list.Clone();
			listOlder.Prayers = list.Prayers.Concat(new[] { new KeyValuePair<Guid, Prayer>(addedOlder, new Prayer { Title = "o" }) }).ToDictionary().AsReadOnly();
			var listNewer = list.Clone();
			listNewer.Title = "Renamed";
			listNewer.Prayers = new Dictionary<Guid, Prayer> { { kept, new Prayer { Title = "p2" } }, { addedNewer, new Prayer { Title = "n" } } }.AsReadOnly();
			// Older adds "o"; newer renames the list, edits kept's title to "p2" and adds "n". The
			// merge keeps all three changes.
			var mergedList = PrayerListSyncItem.MergeChanges(new MergeTriple<PrayerListSyncItem> { Original = list, Older = listOlder, Newer = listNewer });
			Assert.Equal("Renamed", mergedList.Title);
			Assert.Equal(new[] { "n", "o", "p2" }, mergedList.Prayers.Values.Select(x => x.Title).OrderBy(x => x));

			// a date prayed on one side only is kept
			var status = new PrayerStatusSyncItem { Id = "s" };
			var statusOlder = status.Clone();
			statusOlder.LastPrayed = new DateTime(2020, 1, 2);
			// Newer is an unedited clone, so only the older side has a LastPrayed.
			var mergedStatus = PrayerStatusSyncItem.MergeChanges(new MergeTriple<PrayerStatusSyncItem> { Original = status, Older = statusOlder, Newer = status.Clone() });
			Assert.Equal(new DateTime(2020, 1, 2), mergedStatus.LastPrayed);
		}

		[Fact]
		public void LargeDocumentsGoUpAsPatches()
		{
			// The code document holds one 5000-character line, and only its title changes.
			string big = new string('x', 5000);
			// The notes document has 100 item ids; only its title and revision number change.
			var notes = new NotesDocumentSyncItem { Id = NotesDocumentSyncItem.ConvertIdToString(Guid.NewGuid()), Title = "A", RevisionNumber = 1, CreatedDate = new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.FromHours(-5)),
				Items = Enumerable.Range(0, 100).Select(x => new NotesItemRevisionId { Id = Guid.NewGuid(), Revision = Guid.NewGuid() }).ToReadOnlyCollection() };
			var notes2 = notes.Clone();
			notes2.Title = "B";
			notes2.RevisionNumber = 2;
			CheckPatch(notes, notes2);

			var code = new CodeDocumentSyncItem { Id = CodeDocumentSyncItem.ConvertIdToString(Guid.NewGuid()), Title = "Code", Code = new[] { big, "a" }.ToReadOnlyCollection() };
			var code2 = code.Clone();
			code2.Title = "Renamed";
			CheckPatch(code, code2);
		}

		/// <summary>
		/// The patch from before to after must be marked as a patch and survive a JSON round trip.
		/// Applying it to before must then give an item equivalent to after.
		/// </summary>
		static void CheckPatch<T>(T before, T after) where T : JsonPatchableSyncItem<T>, new()
		{
			var patch = (T) after.CreatePatchFrom(before);
			Assert.NotNull(patch);
			Assert.True(patch.IsPatch());
			var patched = (T) RoundTrip(patch).ApplyPatchTo(before);
			Assert.True(patched.IsEquivalentTo(after));
		}
	}
}
