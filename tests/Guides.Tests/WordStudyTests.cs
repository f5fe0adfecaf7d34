/*
 * Tests word-study guide sections on a host built around a reverse interlinear of John 1:1.
 * CreateHost aligns four English words to Greek surface forms and lemmas and registers the
 * interlinear with the catalog, resource lists and manager. The tests then check the word-by-word
 * display, how its per-word state survives copy and save, and that an English word leads to its
 * Greek lemma.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.RichText.Conversions;
using Sytato.Utility;
using Xunit;

namespace Guides.Tests
{
	public class WordStudyTests
	{
		static readonly BibleReference s_john1_1 = GuideHost.Ref("John 1:1");
		static readonly LanguageName s_greek = new LanguageName("el");
		static readonly LemmaDataType s_lemmas = new LemmaDataType("Lemma");
		static readonly StringDataType s_wordNumbers = new StringDataType("WordNumber");

		/// <summary>
		/// A host with a reverse interlinear of John 1:1 ("In the beginning was the Word") aligned to the SEB.
		/// </summary>
		static GuideHost CreateHost()
		{
			var host = new GuideHost();
			var interlinear = new ReverseInterlinearResource("RI-SEB", "SEB", new LanguageName("en"), new[] { s_greek }) { DataType = CommonDataTypes.Bible };
			interlinear.Analyses[s_greek] = "default";
			// Each entry is the translation word, the Greek surface form and the lemma. The
			// article's ὁ has no entry, so displays built from the alignment show four words.
			string[][] words = { new[] { "In", "Ἐν", "ἐν" }, new[] { "beginning", "ἀρχῇ", "ἀρχή" }, new[] { "was", "ἦν", "εἰμί" }, new[] { "Word", "λόγος", "λόγος" } };
			// Container i holds one original word at position i, followed by a space, with its
			// lemma under the "default" analysis and word number "w" + i, aligned to the English
			// word.
			interlinear.AddVerse(s_john1_1, words.Select((word, i) => new TextAlignmentContainer(i, new[]
			{
				new TextAlignmentOriginalWord(word[1], " ", i, new[] { s_lemmas.CreateReference(s_greek, word[2], "default") }, null, s_wordNumbers.CreateReference("w" + i))
			}, new TextAlignmentTranslationWord(word[0]))));
			host.Add(new Resource("SEB"), "Sample English Bible", "text.monograph.bible");
			host.Add(interlinear, "SEB Reverse Interlinear", "lbx.reverse-interlinear");
			host.Link(s_john1_1, interlinear.AddArticle("jn1.1", "John 1:1", GuideHost.Text("Ἐν ἀρχῇ ἦν ὁ λόγος"), s_john1_1));
			// The interlinear is registered in the resource lists, as the preferred one for Greek,
			// and with the manager.
			host.ResourceLists.ReverseInterlinears.Add(host.LibraryCatalog.GetResourceInfo("RI-SEB", ResourceFieldSet.None).Value);
			host.ResourceLists.PreferredReverseInterlinears[s_greek] = interlinear;
			host.ReverseInterlinearManager.AddReverseInterlinear(interlinear);
			host.ResourceLists.Glosses["λόγος"] = new[] { "word", "saying" };
			return host;
		}

		[Fact]
		public void WordByWordShowsTheOriginalWordsAndRestoresTheirState()
		{
			var host = CreateHost();
			// John 1:2 is not in the interlinear: it gets no verse model.
			var section = GuideHost.Run(new WordByWordSection(new GuideServices(host)), new BibleReferenceGuideKey(GuideHost.Ref("John 1:1-2")));

			var verse = section.VerseModels.Single();
			// λόγος follows ἦν directly because the export is built from the aligned words, not
			// from the article text.
			Assert.Contains("Ἐν ἀρχῇ ἦν λόγος", RichTextToPlainText.Convert(section.ExportToRichText(new System.Windows.Size(600, 800))));
			Assert.Equal(new[] { "Ἐν", "ἀρχῇ", "ἦν", "λόγος" }, verse.OriginalWords.Select(w => w.Text));
			Assert.Equal("word; saying", ((WordDisplaySingle) verse.OriginalWords[3]).WordModel.Glosses);

			verse.OriginalWords[3].IsExpanded = true;
			verse.OriginalWords[3].Notes = GuideHost.Text("the Word is Christ");
			// Expanding a word or giving it notes marks the section as needing to be saved.
			Assert.True(section.NeedsSaving);
			section.LemmaOccurrenceCountThreshold = 10;
			section.ShowAllWords = true;
			Assert.True(((WordByWordSection) section.Copy(GuideSectionXmlOptions.None)).ShowAllWords);
			// The section settings come back in a fresh section loaded from this XML. The per-word
			// state is checked on a copy run with the same XML.
			var saved = GuideHost.Save(section, GuideSectionXmlOptions.InternalStorage);
			var copy = GuideHost.Run(new WordByWordSection(new GuideServices(host)), section.Key, saved);
			Assert.Equal(new object[] { true, 10 }, new object[] { copy.ShowAllWords, copy.LemmaOccurrenceCountThreshold });
			copy = GuideHost.Run((WordByWordSection) section.Copy(GuideSectionXmlOptions.None), section.Key, saved);

			var words = copy.VerseModels.Single().OriginalWords;
			// Only the fourth word was expanded, so only it comes back expanded, with its notes.
			Assert.Equal(new[] { false, false, false, true }, words.Select(w => w.IsExpanded));
			Assert.Equal("the Word is Christ", string.Concat(words[3].Notes.OfType<Sytato.RichText.RichTextRun>().Select(r => r.Text)));
		}

		[Fact]
		public void HebrewAndGreekWordsRingTheLemmasTheTranslationWordStandsFor()
		{
			var host = CreateHost();
			// The key is the English word "Word" in the SEB. The interlinear aligns it to λόγος,
			// so one hit is expected.
			var section = GuideHost.Run(new GreekWordsSection(host.ReverseInterlinearManager, host.LibraryCatalog, new GuideServices(host)),
				new WordGuideKey { Word = "Word", WordLanguage = new LanguageName("en"), SourceResourceId = "SEB" });

			Assert.True(section.HasContent);
			Assert.Equal(1, section.TotalHitCount);
		}
	}
}
