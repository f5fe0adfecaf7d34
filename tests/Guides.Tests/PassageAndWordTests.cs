/*
 * Runs the cross-reference, lectionary, original-language definition and textual search sections
 * against a hand-filled GuideHost, and checks view-mode preference migration for resource-word
 * sections. Each test sets up just enough resources, key links, milestones and preferred resource
 * ids to decide what a section picks and in what order. It then asserts on the section's results
 * after GuideHost.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Xunit;

namespace Guides.Tests
{
	public class PassageAndWordTests
	{
		static readonly BibleReference s_john1_1 = GuideHost.Ref("John 1:1");
		static readonly LanguageName s_greek = new LanguageName("el");

		[Fact]
		public void CrossReferencesCountTheVersesTheBibleFootnotesCite()
		{
			var host = new GuideHost();
			// The Bible gets a Bible data-type milestone index alongside its articles.
			var bible = host.Add(new Resource("SEB") { DataType = CommonDataTypes.Bible }, "Sample Bible", "text.monograph.bible");
			bible.MilestoneIndexes.Add(new ResourceMilestoneIndex(ResourceMilestoneKind.DataType, CommonDataTypes.Bible));
			// This empty article is replaced in john by the jn1 article below, and only jn1 is
			// key-linked to John 1:1.
			var john = bible.AddArticle("jn", "John 1:1", new List<RichTextElement>(), s_john1_1);
			var genesis = bible.AddArticle("gn", "Genesis 1:1", new List<RichTextElement> { new RichTextField("bible"), new RichTextRun { Text = "In the beginning God created" }, new RichTextEndElement() }, GuideHost.Ref("Genesis 1:1"));
			// The note cites one verse (Ge 1:1) and a two-verse range (1 Jn 1:1-2), 1 + 2 = 3
			// verses, which is the span count asserted below.
			var note = bible.AddArticle("note", "Note", new List<RichTextElement>
			{
				new RichTextReference { Reference = GuideHost.Ref("Genesis 1:1") }, new RichTextRun { Text = "Ge 1:1" }, new RichTextEndElement(),
				new RichTextReference { Reference = GuideHost.Ref("1 John 1:1-2") }, new RichTextRun { Text = "1 Jn 1:1-2" }, new RichTextEndElement(),
			});
			var content = GuideHost.Text("In the beginning was the Word");
			// The crossref field holds a popup link to the note by its saved position string and
			// is closed by two end elements, one for the link and one for the field.
			content.AddRange(new RichTextElement[] { new RichTextField("crossref"), new RichTextResourcePopupLink { ResourceId = "SEB", Position = note.Position.SaveToString() }, new RichTextRun { Text = "a" }, new RichTextEndElement(), new RichTextEndElement() });
			john = bible.AddArticle("jn1", "John 1:1", content, s_john1_1);
			host.Link(s_john1_1, john);
			// Genesis 1:1 is key-linked to its article; the assertions expect that article's text
			// among the cross-referenced verses.
			host.Link(GuideHost.Ref("Genesis 1:1"), genesis);

			var section = GuideHost.Run(new CrossReferencesSection(host.ResourceManager, host.LibraryCatalog, host.KeyLinkManager, host.ResourceLists), new BibleReferenceGuideKey(s_john1_1));

			Assert.True(section.HasContent);
			Assert.Equal("SEB", section.ResourceLinkCollection.Items.Single().ResourceId);
			string text = string.Concat(section.CrossReferencedVerses.OfType<RichTextRun>().Select(r => r.Text));
			Assert.Contains("In the beginning God created", text);
			Assert.Equal(3, section.CrossReferencedVerses.OfType<RichTextSpan>().Count());
		}

		/// <summary>
		/// Reading offsets are days from today: LECT2 at -7 lies in the past and is expected to be
		/// left out, and LECT3 at 14, the preferred resource, is expected before LECT1 at 7.
		/// </summary>
		[Fact]
		public void LectionariesListTheReadingsToComeOfEachLectionary()
		{
			var host = new GuideHost();
			// LECT4's reading is dated by a Bible reference, not a day: it is left out
			foreach (var reading in new[] { Tuple.Create("LECT1", 7), Tuple.Create("LECT2", -7), Tuple.Create("LECT3", 14), Tuple.Create("LECT4", 0) })
			{
				var lectionary = host.Add(new Resource(reading.Item1), "Lectionary " + reading.Item1, "text.lectionary");
				// Each lectionary is registered in BibleLectionaries and gets a YearMonthDay
				// milestone index whose one milestone covers its one article.
				host.ResourceLists.BibleLectionaries.Add(host.LibraryCatalog.GetResourceInfo(reading.Item1, ResourceFieldSet.None).Value);
				var index = new ResourceMilestoneIndex(ResourceMilestoneKind.DataType, CommonDataTypes.YearMonthDay);
				lectionary.MilestoneIndexes.Add(index);
				DateTime date = DateTime.Today.AddDays(reading.Item2);
				var article = lectionary.AddArticle("d", "Sunday " + reading.Item2, GuideHost.Text("Gospel reading"), s_john1_1);
				index.Milestones.Add(new ResourceMilestone(article.TextRange, null, new[] { reading.Item2 == 0 ? (DataTypeReference) s_john1_1 : CommonDataTypes.YearMonthDay.CreateReference(date.Year, date.Month, date.Day) }));
			}
			host.KeyLinkManager.PreferredResourceIds.Add("LECT3");

			var section = GuideHost.Run(new LectionariesSection(host.ResourceManager, host.ResourceLists, host.LibraryIndex, host.LibraryCatalog, host.KeyLinkManager), new BibleReferenceGuideKey(s_john1_1));

			Assert.True(section.HasContent);
			Assert.Equal(new[] { "LECT3", "LECT1" }, section.LectionaryResourceResults.Select(r => r.ResourceId));
			Assert.Equal("Sunday 14", section.LectionaryResourceResults[0].LectionaryResults.Single().ArticleTitle);
		}

		[Fact]
		public void OriginalLanguageDefinitionShowsTheFirstLexiconArticleOfTheLemma()
		{
			// Both lexicons key-link the Greek word to one article whose text names its lexicon;
			// LEX2 is preferred, and its article is expected as the content and its link first.
			var host = new GuideHost();
			LemmaReference lemma = new LemmaDataType("Lemma").CreateReference(s_greek, "λόγος", "default");
			foreach (string id in new[] { "LEX1", "LEX2" })
			{
				var lexicon = host.Add(new Resource(id), "Lexicon " + id, "text.monograph.lexicon");
				host.KeyLinkManager.AddKeyLink("λόγος", s_greek, new ResourceMilestoneRange(lexicon.AddArticle("a", "λόγος", GuideHost.Text("word, saying (" + id + ")")).Position, lexicon.Articles[0].TextRange.End));
			}
			host.KeyLinkManager.PreferredResourceIds.Add("LEX2");
			var key = WordGuideKey.Create("λόγος", s_greek);
			// The key carries a lemma; an otherwise equal key without one is expected not to be
			// supported.
			key.Lemma = lemma;

			var section = GuideHost.Run(new OriginalLanguageDefinitionSection(new GuideServices(host)), key);

			Assert.Equal("word, saying (LEX2)", string.Concat(section.RichTextContent.OfType<RichTextRun>().Select(r => r.Text)));
			Assert.Equal(new[] { "LEX2", "LEX1" }, section.ResourceLinkCollection.Items.Select(l => l.ResourceId));
			Assert.False(section.SupportsKey(WordGuideKey.Create("λόγος", s_greek)));
		}

		/// <summary>
		/// ONE holds one match and TWO two, one per article, for 3 hits in all, with TWO listed
		/// first; the capital W in ONE's text still counts, and NONE, with no match, is not listed.
		/// </summary>
		[Fact]
		public void TextualSearchesListTheResourcesWithTheMostHitsFirst()
		{
			var host = new GuideHost();
			var one = host.Add(new Resource("ONE"), "One", "text.monograph");
			one.AddArticle("a", "A", GuideHost.Text("the Word was God"));
			var two = host.Add(new Resource("TWO"), "Two", "text.monograph");
			two.AddArticle("a", "A", GuideHost.Text("the word of the Lord"));
			two.AddArticle("b", "B", GuideHost.Text("a word in season"));
			host.Add(new Resource("NONE"), "None", "text.monograph").AddArticle("a", "A", GuideHost.Text("silence"));

			var section = GuideHost.Run(new TextualSearchesSection(host.ResourceManager, host.ResourceLists, host.LibraryIndex, host.KeyLinkManager, host.LibraryCatalog), WordGuideKey.Create("word", new LanguageName("en")));

			Assert.Equal(new[] { "TWO", "ONE" }, section.ResourceLinkCollection.Items.Select(l => l.ResourceId));
			Assert.Equal(3, section.HitCount);
		}

		/// <summary>
		/// Three migration strategies are registered, one per section name, and the Topics
		/// preferences object is created before any migration runs.
		/// </summary>
		[Fact]
		public void ViewModeMigrationWritesTheOldModeOnceForTheSectionsType()
		{
			var host = new GuideHost();
			var migration = new PreferencesMigration();
			foreach (string name in new[] { "Topics", "Illustrations", "PreachingThemes" })
				migration.Register(new ResourceWordSectionMigrationStrategy(host.UserPreferencesManager.UserPreferences, name));
			var topics = new ResourceWordSectionPreferences(host.UserPreferencesManager.UserPreferences, "Topics");

			// Migrate returns true for a registered preference name, and the stored value is
			// capitalized: cloud becomes Cloud.
			Assert.True(migration.Migrate("TopicsSectionViewModePreferences", XmlReader.Create(new StringReader("<Preference ViewMode=\"cloud\"/>"))));
			// A second Topics migration with list is expected to leave the first value, Cloud, in
			// place.
			migration.Migrate("TopicsSectionViewModePreferences", XmlReader.Create(new StringReader("<Preference ViewMode=\"list\"/>")));
			// An Illustrations preference without a ViewMode attribute is expected to read back as
			// Tags, while PreachingThemes, never migrated, stays null.
			migration.Migrate("IllustrationsSectionViewModePreferences", XmlReader.Create(new StringReader("<Preference/>")));

			Assert.Equal("Cloud", topics.ViewMode.GetValue());
			Assert.Equal("Tags", new ResourceWordSectionPreferences(host.UserPreferencesManager.UserPreferences, "Illustrations").ViewMode.GetValue());
			Assert.Null(new ResourceWordSectionPreferences(host.UserPreferencesManager.UserPreferences, "PreachingThemes").ViewMode.GetValue());
		}
	}
}
