/*
 * Runs two guide sections for John 1:1 against a GuideHost filled by hand: ImportantWordsSection
 * weighs lemmas taken from a Bible's content units, and MusicSection orders music tagged with the
 * passage.
 */
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Utility;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Xunit;

namespace Guides.Tests
{
	/// <summary>
	/// The sections whose files were missing from 011 and were written from their callers.
	/// </summary>
	public class GapSectionTests
	{
		/// <summary>
		/// Shared references and languages; s_lemmas builds the Greek lemma references that the
		/// content units carry.
		/// </summary>
		static readonly BibleReference s_john1_1 = GuideHost.Ref("John 1:1");
		static readonly LanguageName s_english = new LanguageName("en");
		static readonly LanguageName s_greek = new LanguageName("el");
		static readonly LemmaDataType s_lemmas = new LemmaDataType("Lemma");

		[Fact]
		public void ImportantWordsWeighTheLemmasOfThePassageInTheBibleItOpensIn()
		{
			var host = new GuideHost();
			var bible = host.Add(new Resource("SEB"), "Sample English Bible", "text.monograph.bible");
			// The catalog entry is fetched, given English as its language and added again, so the
			// Bible is recorded as an English resource.
			var info = host.LibraryCatalog.GetResourceInfo("SEB", ResourceFieldSet.None).Value;
			info.Languages = new[] { s_english };
			host.LibraryCatalog.AddResource(info);
			host.Link(s_john1_1, bible.AddArticle("jn1.1", "John 1:1", GuideHost.Text("In the beginning was the Word"), s_john1_1));
			// Each entry is "surface:lemma"; λόγος appears twice and is expected first, and the
			// three distinct lemmas give a Words count of 3.
			host.RichTextContentExtractor.AddUnits("SEB", s_john1_1, new[] { "Word:λόγος", "God:θεός", "Word:λόγος", "the:ὁ" }
				.Select(w => w.Split(':'))
				.Select(w => new RichTextContentUnit(new[] { "bible" }, s_english, new[] { w[0] }, new[] { new RichTextContentPart(s_lemmas.CreateReference(s_greek, w[1], "default")) })));

			var section = GuideHost.Run(new ImportantWordsSection(host.ResourceManager, host.ResourceLists, host.LibraryCatalog, host.LibraryIndex, host.KeyLinkManager, host.ReverseInterlinearManager, host.RichTextContentExtractor), new BibleReferenceGuideKey(s_john1_1));

			Assert.Equal("λόγος", section.Words.First().Lemma.Text);
			Assert.Equal(3, section.Words.Count);
			// The subtitle is the title of the Bible the words were read from.
			Assert.Equal("Sample English Bible", section.Subtitle);
		}

		[Fact]
		public void MusicListsTheMusicTaggedWithThePassageMostRelevantFirst()
		{
			var host = new GuideHost();
			// h3 is tagged only with Ephesians 2:8 and the pictures resource is media.images;
			// neither of them appears in the result.
			var hymnal = host.Add(new Sytato.DigitalLibrary.Resources.Media.MediaResource("HYMNS"), "Hymnal", "media.music");
			hymnal.Media.Add(new MediaMetadata("h1", "Of the Father's Love Begotten", new[] { GuideHost.Ref("John 1:1-14") }, new string[0]));
			hymnal.Media.Add(new MediaMetadata("h2", "Word of God, Across the Ages", new[] { s_john1_1, GuideHost.Ref("John 1:1-2") }, new string[0]));
			hymnal.Media.Add(new MediaMetadata("h3", "Amazing Grace", new[] { GuideHost.Ref("Ephesians 2:8") }, new string[0]));
			var pictures = host.Add(new Sytato.DigitalLibrary.Resources.Media.MediaResource("PICS"), "Pictures", "media.images");
			pictures.Media.Add(new MediaMetadata("p1", "Scroll", new[] { s_john1_1 }, new string[0]));

			var section = GuideHost.Run(new MusicSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.ResourceLists, host.UserPreferencesManager.UserPreferences), new BibleReferenceGuideKey(s_john1_1));

			// h2, tagged with John 1:1 itself and a two-verse range, is expected before h1, tagged
			// only with John 1:1-14; titles are compared as the joined text of their runs.
			Assert.Equal(new[] { "Word of God, Across the Ages", "Of the Father's Love Begotten" }, section.Items.Select(i => string.Concat(i.RichTextTitle.OfType<Sytato.RichText.RichTextRun>().Select(r => r.Text))));
		}
	}
}
