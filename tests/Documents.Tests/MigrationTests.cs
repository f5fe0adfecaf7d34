/*
 * Checks that the migration utilities turn legacy XML and delimited text into sync items and
 * contract objects, and that each ResourceList subtype survives both of its serializations. The
 * first test feeds each utility one small hand-written document and asserts on the few fields that
 * show attributes, child elements and encoded parameter strings were mapped. The migrated word
 * find is then submitted to an in-memory sync server to show it is a storable item. The second
 * test builds one list of each subtype and compares every copy with IsEquivalentTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvinix.Documents.Contracts.ClippingsDocs;
using Lorvinix.Documents.Contracts.PassageLists;
using Lorvinix.Documents.Contracts.PrayerLists;
using Lorvinix.Documents.Contracts.ReadingListStatuses;
using Lorvinix.Documents.Contracts.ReadingPlans;
using Lorvinix.Documents.Contracts.ResourceLists;
using Lorvinix.Documents.Contracts.VisualFilters;
using Lorvinix.Documents.Contracts.WordFinds;
using Lorvinix.Sync;
using Sytato.Utility;
using Sytato.Utility.Json;
using Xunit;

namespace Documents.Tests
{
	public class MigrationTests
	{
		[Fact]
		public void LegacyXmlBecomesSyncItems()
		{
			// Rich text is kept as its inner markup, so "a <b>b</b>" comes back unescaped, and the
			// semicolon-separated tags "x;y" become two tags, joined here with "|" only to compare
			// them as one string.
			var clippings = ClippingsMigrationUtility.LoadXml("<clippings><items><clipping start-position='a' created-at='2012-05-06T07:08:09Z' resource-id='LLS:1'>" +
				"<rich-text>a <b>b</b></rich-text><title>T</title><tags>x;y</tags></clipping></items></clippings>");
			ClippingsItemRevisionData clipping = clippings.Items.Single();
			Assert.Equal(new[] { "a <b>b</b>", "T", "x|y" }, new[] { clipping.Content, clipping.UserTitle, string.Join("|", clipping.Tags) });

			// The provider attribute holds a parameters string with a URL-escaped value, so
			// ResourceId=LLS%3A1 reads back as LLS:1. Head and Ref both become items in document
			// order, which puts the reference at index 1.
			PassageListsMigrationUtility.LoadFromXml("<PassageList PreviewResourceListProvider='=Single&amp;ResourceId=LLS%3A1'><Items><Head>H</Head><Ref>Bible.Jn3.16</Ref></Items></PassageList>", out PassageListSyncItem passages);
			Assert.Equal("LLS:1", ((SingleResourceList) passages.ResourceList).ResourceId);
			Assert.Equal("Bible.Jn3.16", passages.Items[1].Reference);
			// A document carrying only the PassageListResourceListProvider attribute fills
			// ResourceList from it as well.
			PassageListsMigrationUtility.LoadFromXml("<PassageList PassageListResourceListProvider='=Single&amp;ResourceId=LLS%3A2'><Items/></PassageList>", out PassageListSyncItem ownList);
			Assert.Equal("LLS:2", ((SingleResourceList) ownList.ResourceList).ResourceId);

			// The word grid is a flat string cut into rows: value 'abcd' with rows='2' gives two
			// rows of width 2, "ab" and "cd". Words are keyed by their root attribute.
			WordFindSyncItem wordFind = WordFindsMigrationUtility.LoadFromXml("<doc><word-find-data><settings culture='en' display='WordList' size='Small' allow-up='true'/>" +
				"<word-grid value='abcd' rows='2'/><available-words><word root='ab' culture='en' content='ab' weight='0.5' direction='Horizontal' angle='Zero' row-start='0' row-end='0' " +
				"column-start='0' column-end='1' is-found='false' is-placed='true'/></available-words><removed-words/><passage value='p'/></word-find-data></doc>");
			Assert.Equal(new[] { "ab", "cd" }, wordFind.Grid);
			Assert.Equal(WordDirection.Horizontal, wordFind.Words["ab"].Direction);
			// Before submitting, the item gets an id made from a new Guid through the type's own
			// conversion, a title and a modified date.
			wordFind.Id = WordFindSyncItem.ConvertGuidToId(Guid.NewGuid());
			wordFind.Title = "Word find";
			wordFind.ModifiedDate = DateTimeOffset.UtcNow;
			var server = new Lorvinix.Sync.Server.SyncServer(new Lorvinix.Sync.Server.InMemory.InMemorySyncServerRepository<WordFindSyncItem>());
			// SubmitItems reports the ids it accepted; exactly the word find's id is expected.
			Assert.Equal(new[] { wordFind.Id }, server.SubmitItems(new Lorvinix.Sync.Server.SyncClientIds { ServerId = server.ServerId, ClientId = "a" }, new SyncItem[] { wordFind }, new SyncSubmitItemsSettings()).SuccessfulItemIds);

			// The delegate maps each query's formatting-style name to a style, so Bold becomes
			// styles/Bold; the search-kind text bible maps to VisualFilterSearchKind.Bible, and
			// MatchForms, absent from the XML, stays null.
			VisualFilterSyncItem filter = VisualFiltersUtility.LoadFromXml("<filter><search-kind>bible</search-kind><match-case>true</match-case><queries><query formatting-style='Bold'><text>love</text></query></queries>" +
				"<saved-resource-list-provider>=All&amp;Title=Bibles</saved-resource-list-provider></filter>", x => "styles/" + x);
			Assert.Equal(new object[] { VisualFilterSearchKind.Bible, true, null, "styles/Bold", "Bibles" },
				new object[] { filter.SearchKind, filter.MatchCase, filter.MatchForms, filter.Queries.Single().Style, ((AllResourceList) filter.ResourceList).Title });

			// The week limiter's true days become the comma list monday,friday; the frequency
			// start-date sets StartDate and, with no end date given, EndDate is null. One status
			// item comes back, its id derived from the prayer's Guid key by
			// PrayerStatusSyncItem.ConvertGuidToId.
			PrayerListsUtility.LoadFromXml("<prayer-list xml-version='6'><prayer title='P' repeat='true' last-prayed='2013-01-02'><tag>a b</tag><frequency start-date='2013-01-01'><limiter><week monday='true' friday='true'/></limiter></frequency></prayer></prayer-list>",
				Guid.NewGuid(), "42", out PrayerListSyncItem prayerList, out List<PrayerStatusSyncItem> statuses);
			Prayer prayer = prayerList.Prayers.Values.Single();
			Assert.Equal(new object[] { "monday,friday", new DateTime(2013, 1, 1), null }, new object[] { prayer.Schedule.WeeklyDays, prayer.Schedule.StartDate, prayer.Schedule.EndDate });
			Assert.Equal(PrayerStatusSyncItem.ConvertGuidToId(prayerList.Prayers.Keys.Single()), statuses.Single().Id);

			// Days 'Monday, Friday' parse into the flag union. The second reading's
			// contents-entry-range parameters give entry end b in Sessions[1]. ReadSessions is
			// "0", matching that only the first reading, index 0, has is-read true.
			ReadingPlansMigrationUtility.LoadFromXml("<plan><plan-settings><user-edited-title value='false'/><frequency mode='SpecificDay' days='Monday, Friday'/><start-date value='2014-01-06'/>" +
				"<timeframe mode='Weeks' weeks='2'/><range use-entire-resource='true'/></plan-settings><readings><reading date='2014-01-06' is-read='true'><verses><reference value='Bible.Gen1'/></verses></reading>" +
				"<reading date='2014-01-10' is-read='false'><verses><contents-entry-range value='entryStart=a&amp;entryEnd=b'/></verses></reading></readings></plan>", out ReadingPlanSyncItem plan, out ReadingPlanStatusSyncItem planStatus);
			Assert.Equal(ReadingPlanFrequencyDays.Monday | ReadingPlanFrequencyDays.Friday, plan.Settings.Frequency.Days);
			Assert.Equal("b", plan.Schedule.Sessions[1].Readings[0][0].ContentsEntryEnd);
			Assert.Equal("0", planStatus.ReadSessions);

			// The status text is four '!'-separated fields: title, author, a URL whose path part
			// comes back as a/b, and a code expected to parse as Read.
			ReadingListStatusMigrationUtility.ParseReadingListStatusData("Title!Author!http://catalog.example/a/b!2", out string title, out string author, out string path, out ReadingListCompletionStatus status);
			Assert.Equal(new object[] { "Title", "Author", "a/b", ReadingListCompletionStatus.Read }, new object[] { title, author, path, status });
		}

		[Fact]
		public void ResourceListsRoundTrip()
		{
			// Used both inside the composite and as a standalone entry in the list.
			var single = new SingleResourceList { ResourceId = "LLS:1" };
			// The ampersand in "All & more" checks that values are escaped in the parameters
			// string, where & also separates entries. The composite covers nested providers.
			var lists = new ResourceList[]
			{
				new AllResourceList { Title = "All & more", ResourceType = "text.monograph" },
				new ByDataTypeResourceList { Title = "Bibles", DataType = "bible" },
				new CollectionResourceList { CollectionName = "C" },
				new CompositeResourceList { Providers = new ResourceList[] { single, new MultipleResourceList { ResourceIds = new[] { "LLS:2", "LLS:3" }.ToReadOnlyCollection() } }.ToReadOnlyCollection() },
				new GroupedTextResourceList { Title = "G", ResourceIds = new[] { "LLS:4" }.ToReadOnlyCollection() },
				new MyContentResourceList { Title = "Mine" },
				new OpenResourceList { Title = "Open" },
				single,
				new TopResourceList { Title = "Top", DataType = "bible", ResultLimit = 5 },
			};
			foreach (ResourceList list in lists)
			{
				string text = list.ToParametersDictionary().ToString();
				// The text is reparsed through a new ParametersDictionary before loading, and the
				// text or JSON is passed as the assertion message so a failing subtype can be
				// seen.
				Assert.True(ResourceList.LoadFromParametersDictionary(new ParametersDictionary(text)).IsEquivalentTo(list), text);
				string json = JsonUtility.ToJson(list);
				Assert.True(JsonUtility.FromJson<ResourceList>(json).IsEquivalentTo(list), json);
			}
			// A parameters string holding only Title, without the empty-named kind entry such as
			// =Single, cannot be loaded and throws InvalidDataException.
			Assert.Throws<System.IO.InvalidDataException>(() => ResourceList.LoadFromParametersDictionary(new ParametersDictionary("Title=x")));
		}
	}
}
