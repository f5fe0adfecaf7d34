/*
 * Tests word-study and passage guide sections against a GuideHost filled with in-memory resources:
 * reverse interlinears, dictionaries, grammatical data, pericopes, media and library books. Most
 * tests follow the same steps: build the data, run the section for a key, assert its counts,
 * ordering and rich-text export, then often change a setting, save the section and restore it into
 * a new instance run for the same key. Lemma, AddInterlinear, CreateLibraryHost,
 * CreateCommentariesVariant and AddLinked are the shared builders. AddInterlinear also decides
 * which interlinear becomes preferred for each original language.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Sytato.DataTypes;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources.GrammaticalRelationships;
using Sytato.DigitalLibrary.Resources.Media;
using Sytato.DigitalLibrary.Resources.PericopeSets;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.Globalization;
using Sytato.RichText;
using Sytato.Utility;
using Xunit;

namespace Guides.Tests
{
	public class WordStudySectionTests
	{
		static readonly LanguageName s_greek = new LanguageName("el");
		static readonly LanguageName s_hebrew = new LanguageName("he");
		/// <summary>
		/// Every lemma in these tests is made from this one data type through Lemma.
		/// </summary>
		static readonly LemmaDataType s_lemmas = new LemmaDataType("Lemma");

		static LemmaReference Lemma(LanguageName language, string text)
		{
			// The "default" analysis matches the one AddInterlinear stores for the original
			// language in interlinear.Analyses.
			return s_lemmas.CreateReference(language, text, "default");
		}

		/// <summary>
		/// Adds a reverse interlinear of the Bible: each verse a list of (translation word, original lemma) pairs.
		/// </summary>
		static ReverseInterlinearResource AddInterlinear(GuideHost host, string bibleId, LanguageName translation, LanguageName original, params object[] verses)
		{
			var interlinear = new ReverseInterlinearResource("RI-" + bibleId, bibleId, translation, new[] { original }) { DataType = CommonDataTypes.Bible };
			interlinear.Analyses[original] = "default";
			// verses alternates a reference string with a string array of (translation, lemma)
			// pairs. For example, "John 1:1", { "beginning", "ἀρχή", "Word", "λόγος" } gives two
			// containers: n=0 pairs beginning with ἀρχή, and n=1 pairs Word with λόγος.
			for (int i = 0; i < verses.Length; i += 2)
			{
				var words = (string[]) verses[i + 1];
				// Each container holds one original word whose lemma text is the original word
				// itself, with n as its index.
				interlinear.AddVerse(GuideHost.Ref((string) verses[i]), Enumerable.Range(0, words.Length / 2).Select(n => new TextAlignmentContainer(n,
					new[] { new TextAlignmentOriginalWord(words[2 * n + 1], " ", n, new[] { Lemma(original, words[2 * n + 1]) }, null, null) }, new TextAlignmentTranslationWord(words[2 * n]))));
			}
			// The fourth argument is the trait list: LXX is tagged septuagint and every other
			// Bible is tagged bible.
			host.Add(new Resource(bibleId) { DataType = CommonDataTypes.Bible }, bibleId, "text.monograph.bible", bibleId == "LXX" ? "septuagint" : "bible");
			host.Add(interlinear, bibleId + " Reverse Interlinear", "lbx.reverse-interlinear");
			host.ReverseInterlinearManager.AddReverseInterlinear(interlinear);
			// The first interlinear added for an original language stays preferred, which is why
			// SEB, added before ESV, is the default in the translation test.
			if (!host.ResourceLists.PreferredReverseInterlinears.ContainsKey(original))
				host.ResourceLists.PreferredReverseInterlinears[original] = interlinear;
			return interlinear;
		}

		static string Plain(IEnumerable<RichTextElement> text)
		{
			// Only runs count, so paragraphs, end elements, links and tabs add nothing to the
			// text.
			return string.Concat(text.OfType<RichTextRun>().Select(r => r.Text));
		}

		[Fact]
		public void DefinitionShowsThePreferredDictionaryAndKeepsItsCollectionInACopy()
		{
			var host = new GuideHost();
			host.KeyLinkManager.ResourceCollections = host.ResourceCollectionManager;
			foreach (string id in new[] { "D1", "D2", "D3" })
			{
				var dictionary = host.Add(new Resource(id), "Dictionary " + id, "text.monograph.dictionary");
				// The run is the only element Plain returns, so the article reads as "Grace is
				// favour (Dn)."
				var article = dictionary.AddArticle("grace", "Grace", new RichTextElement[] { new RichTextParagraph(), new RichTextRun { Text = "Grace is favour (" + id + ")." }, new RichTextEndElement() });
				// Every dictionary gets the same key link "grace" in the current language,
				// spanning from the article's position to its end.
				host.KeyLinkManager.AddKeyLink("grace", Culture.Current.LanguageName, new ResourceMilestoneRange(article.Position, article.TextRange.End));
			}
			// D2 ranks above D3; D1 is not preferred.
			host.KeyLinkManager.PreferredResourceIds.AddRange(new[] { "D2", "D3" });
			// "Mine" holds only D1's record id, so choosing it leaves D1 as the only dictionary.
			host.ResourceCollectionManager.AddResourceCollection(new ResourceCollectionInfo("mine", "Mine", new[] { host.LibraryCatalog.GetResourceInfo("D1", ResourceFieldSet.None).Value.RecordId }));

			var section = GuideHost.Run(new DefinitionSection(host.ResourceCollectionManager, host.LibraryCatalog, host.KeyLinkManager), WordGuideKey.Create("grace", Culture.Current.LanguageName));

			Assert.Equal("Dictionary D2", section.ResourceTitle);
			Assert.Equal("Grace is favour (D2).", Plain(section.RichTextContent));
			Assert.True(section.ArticleFits);
			// The shown dictionary is not repeated in the links: the preferred D3 comes next, then
			// D1.
			Assert.Equal(new[] { "D3", "D1" }, section.ResourceLinkCollection.Items.Select(l => l.ResourceId));
			// A link title joins the resource title and the article title with " | ".
			Assert.Equal("Dictionary D3 | Grace", section.ResourceLinkCollection.Items[0].ResourceTitle);
			// Export puts the shown dictionary first, followed by the listed links.
			Assert.Equal(new[] { "D2", "D3", "D1" }, section.ExportToRichText(new Size(600, 800)).OfType<RichTextResourceLink>().Select(l => l.ResourceId));
			Assert.False(section.SupportsKey(WordGuideKey.Create("...", Culture.Current.LanguageName)));

			// The selection is made while settings are open, and the asserted change appears after
			// they close.
			section.SettingsOpen = true;
			section.CollectionSelector.RefreshResourceListProviders();
			section.CollectionSelector.SelectedItem = section.CollectionSelector.ResourceListProviders.Single(p => p.Title == "Mine");
			section.SettingsOpen = false;
			Assert.Equal("Dictionary D1", section.ResourceTitle);

			// Saving with None keeps the chosen collection and the shown article, but no link
			// results.
			var copy = GuideHost.Run(new DefinitionSection(host.ResourceCollectionManager, host.LibraryCatalog, host.KeyLinkManager), section.Key, GuideHost.Save(section, GuideSectionXmlOptions.None));
			Assert.Equal("Mine", copy.SelectedCollectionTitle);
			Assert.Equal("Dictionary D1", copy.ResourceTitle);
			Assert.Empty(copy.ResourceLinkCollection.Items);
		}

		[Fact]
		public void SeptuagintTranslationRingsTheHebrewWordsTheGreekLemmaTranslates()
		{
			var host = new GuideHost();
			// Pairs here are a Greek word, then the Hebrew lemma it renders. λόγος renders דָּבָר
			// in 1 Samuel 3:1 and 3:21 and אֹמֶר in Psalm 19:3, which gives 3 hits and ring counts
			// of 2 then 1.
			AddInterlinear(host, "LXX", s_greek, s_hebrew,
				"Genesis 15:1", new[] { "ῥῆμα", "דָּבָר" },
				"1 Samuel 3:1", new[] { "λόγος", "דָּבָר" },
				"Psalm 19:3", new[] { "λόγος", "אֹמֶר" },
				"Isaiah 1:1", new[] { "ὅρασις", "חָזוֹן" },
				"1 Samuel 3:21", new[] { "λόγος", "דָּבָר" });
			var key = new WordGuideKey { Lemma = Lemma(s_greek, "λόγος"), WordLanguage = s_greek };

			var section = GuideHost.Run(new SeptuagintTranslationSection(host.ReverseInterlinearManager, host.LibraryCatalog, new GuideServices(host)), key);

			Assert.True(section.HasContent);
			Assert.Equal(3, section.TotalHitCount);
			Assert.Equal("LXX", section.Subtitle);
			Assert.Equal(new[] { 2, 1 }, section.RingModel.DataPoints.Select(p => p.Count));
			// The two 1 Samuel hits and the Psalm hit land in the second and third of four density
			// buckets.
			Assert.Equal(new[] { 0, 2, 1, 0 }, section.DensityModel.Data.Select(d => d.Hits));
			section.IsCenterSelected = true;
			// With the centre selected, the first concordance lists the two דָּבָר verses in
			// order.
			Assert.Equal(new[] { "1 Samuel 3:1", "1 Samuel 3:21" }, section.AllConcordances[0].ReferenceHits.Select(h => h.Reference.ToString()));
			// A Hebrew-lemma key is rejected even though the interlinear holds Hebrew lemmas.
			Assert.False(section.SupportsKey(new WordGuideKey { Lemma = Lemma(s_hebrew, "דָּבָר"), WordLanguage = s_hebrew }));
		}

		[Fact]
		public void OriginalLanguageTranslationRingsTheTranslationsOfTheLemmaInTheChosenBible()
		{
			var host = new GuideHost();
			// In SEB, λόγος is translated Word, word and message, which gives 3 hits. Word and
			// word share one ring point, so the asserted titles are word and message.
			AddInterlinear(host, "SEB", new LanguageName("en"), s_greek,
				"John 1:1", new[] { "beginning", "ἀρχή", "Word", "λόγος" },
				"Luke 8:11", new[] { "word", "λόγος" },
				"Acts 10:36", new[] { "message", "λόγος" });
			// ESV comes second, so SEB stays preferred; ESV's only λόγος hit is Mark 4:14.
			AddInterlinear(host, "ESV", new LanguageName("en"), s_greek, "Mark 4:14", new[] { "sower", "σπείρω", "word", "λόγος" });
			var key = new WordGuideKey { Lemma = Lemma(s_greek, "λόγος"), WordLanguage = s_greek };

			var section = GuideHost.Run(new OriginalLanguageTranslationSection(host.ReverseInterlinearManager, host.LibraryCatalog, new GuideServices(host)), key);

			Assert.Equal(3, section.TotalHitCount);
			Assert.Equal("SEB", section.Subtitle);
			Assert.Equal(new[] { "word", "message" }, section.RingModel.DataPoints.Select(p => p.Title.ToLowerInvariant()));

			section.SettingsOpen = true;
			section.ResourceSelector.RefreshResourceListProviders();
			section.ResourceSelector.SelectedItem = section.ResourceSelector.ResourceListProviders.Single(p => p.Title == "ESV");
			section.SettingsOpen = false;
			Assert.Equal(1, section.TotalHitCount);

			// A settings-only save keeps ESV as the choice, and the copy finds the single Mark
			// 4:14 hit again.
			var copy = GuideHost.Run(new OriginalLanguageTranslationSection(host.ReverseInterlinearManager, host.LibraryCatalog, new GuideServices(host)), key, GuideHost.Save(section, GuideSectionXmlOptions.SettingsOnly));
			Assert.Equal("ESV", copy.SelectedResourceTitle);
			Assert.Equal("Mark 4:14", copy.RingModel.DataPoints.Single().Data is CombinedTranslationResult result ? result.References.Single().ToString() : null);
			// An English word with no lemma is rejected.
			Assert.False(section.SupportsKey(WordGuideKey.Create("word", new LanguageName("en"))));
		}

		[Fact]
		public void GrammaticalRelationshipsListTheRelatedWordsByRelationAndKeepTheChosenView()
		{
			var host = new GuideHost();
			AddInterlinear(host, "SEB", new LanguageName("en"), s_greek, "John 1:1", new[] { "Word", "λόγος", "God", "θεός" });
			// The grammar resource is tied to SEB and is set below as the preferred grammar for
			// Greek.
			var grammar = host.Add(new GrammaticalRelationshipsResource("GR", "SEB", "default"), "Grammar", "lbx.grammar");
			host.ResourceLists.PreferredGrammaticalRelationships[s_greek] = host.LibraryCatalog.GetResourceInfo("GR", ResourceFieldSet.None).Value;
			// One hit citing one verse; θεός carries it twice, so its HitCount is 2.
			var hit = new GrammaticalHit("Nominative", new DataTypeReference[0], new DataTypeReference[0], new[] { GuideHost.Ref("John 1:1") });
			grammar.Constituents["λόγος"] = new List<GrammaticalConstituent>
			{
				new GrammaticalConstituent("Subject", new[] { new GrammaticalRelatedWord(Lemma(s_greek, "θεός"), new[] { hit, hit }) }),
				new GrammaticalConstituent("WithVerb", "εἰμί γίνομαι ἔρχομαι λέγω ποιέω ἀκούω".Split(' ').Select(verb => new GrammaticalRelatedWord(Lemma(s_greek, verb), new[] { hit }))),
			};
			// The glosses are expected back joined with "; ".
			host.ResourceLists.Glosses["θεός"] = new[] { "God", "god" };
			var key = new WordGuideKey { Lemma = Lemma(s_greek, "λόγος"), WordLanguage = s_greek };

			var section = GuideHost.Run(new GrammaticalRelationshipsSection(host.ResourceManager, host.LibraryCatalog, host.ResourceLists, host.ReverseInterlinearManager, host.TransliterationManager), key);

			// The section lists WithVerb first, although Subject was added first.
			Assert.Equal(new[] { "WithVerb", "Subject" }, section.GrammaticalConstituents.Select(c => c.DisplayText));
			Assert.Equal(new[] { true, false }, section.GrammaticalConstituents.Select(c => c.MoreItemsAvailable));
			var god = section.GrammaticalConstituents[1].RelatedWords.Single();
			Assert.Equal("God; god", god.Glosses);
			Assert.Equal(2, god.HitCount);
			// The bold runs are the section heading followed by each constituent name.
			Assert.Equal(new[] { "Grammatical Relationships", "WithVerb", "Subject" }, section.ExportToRichText(new Size(600, 800)).OfType<RichTextRun>().Where(r => r.FontBold == true).Select(r => r.Text));

			// The second display option is the one named "verses".
			section.SelectedDisplayOption = section.AvailableDisplayOptions[1];
			var copy = GuideHost.Run(new GrammaticalRelationshipsSection(host.ResourceManager, host.LibraryCatalog, host.ResourceLists, host.ReverseInterlinearManager, host.TransliterationManager), key, GuideHost.Save(section, GuideSectionXmlOptions.None));
			Assert.Equal("verses", copy.SelectedDisplayOption.Name);
			// The restored copy keeps the chosen view, but its constituents are null.
			Assert.Null(copy.GrammaticalConstituents);
			Assert.False(section.SupportsKey(WordGuideKey.Create("λόγος", s_greek)));
		}

		[Fact]
		public void ImportantWordsCountLessTheLemmasTheNearbyPericopesShare()
		{
			var host = new GuideHost();
			LanguageName english = Culture.Current.LanguageName;
			var bible = host.Add(new Resource("SEB") { DataType = CommonDataTypes.Bible }, "Sample English Bible", "text.monograph.bible");
			// Each string is "translation lemma". John 1:1 has λόγος twice, θεός twice and ἀρχή
			// once, and θεός also appears once in each later verse. θεός still ranks last despite
			// its two uses there.
			var units = new Dictionary<string, string[]> { { "John 1:1", new[] { "Word λόγος", "Word λόγος", "God θεός", "God θεός", "beginning ἀρχή" } }, { "John 1:19", new[] { "God θεός" } }, { "John 1:29", new[] { "God θεός" } } };
			foreach (var verse in units)
			{
				var article = bible.AddArticle(verse.Key, verse.Key, GuideHost.Text("text of " + verse.Key), GuideHost.Ref(verse.Key));
				host.Link(GuideHost.Ref(verse.Key), article);
				host.RichTextContentExtractor.AddUnits("SEB", GuideHost.Ref(verse.Key), verse.Value.Select(unit => unit.Split(' ')).Select(unit =>
					new RichTextContentUnit(new[] { "bible" }, english, new[] { unit[0] }, new[] { new RichTextContentPart(Lemma(s_greek, unit[1])) })));
			}
			host.ResourceLists.PericopeSets = new PericopeSetsResource("PERICOPES");
			// Three pericopes, each holding one of the three verses above.
			host.ResourceLists.PericopeSets.AllPericopeSets.Add(new PericopeSet(CommonDataTypes.Bible, "SEB", english, new[] { "John 1:1-18", "John 1:19-28", "John 1:29-34" }.Select(r => new Pericope(GuideHost.Ref(r)))));

			var section = GuideHost.Run(new ImportantWordsSection(host.ResourceManager, host.ResourceLists, host.LibraryCatalog, host.LibraryIndex, host.KeyLinkManager, host.ReverseInterlinearManager, host.RichTextContentExtractor), new BibleReferenceGuideKey(GuideHost.Ref("John 1:1")));

			Assert.Equal(new[] { "λόγος", "ἀρχή", "θεός" }, section.Words.Select(w => w.Lemma.Text));
			// Export joins the ranked lemmas with ", ".
			Assert.Contains(section.ExportToRichText(new Size(600, 800)).OfType<RichTextRun>(), r => r.Text == "λόγος, ἀρχή, θεός");
			Assert.False(section.SupportsKey(WordGuideKey.Create("Word", english)));
		}

		[Fact]
		public void MusicExportsEachSongWithItsDescription()
		{
			var host = new GuideHost();
			var hymns = host.Add(new MediaResource("HYMNS"), "Hymns", "media.music");
			// Two hymns are tied to John 1:1, one of them also to John 1:1-2; the third is tied
			// only to John 1:14.
			hymns.Media.Add(new MediaMetadata("grace", "In the Beginning", new[] { GuideHost.Ref("John 1:1") }, new string[0]));
			hymns.Media.Add(new MediaMetadata("word", "Thy Word", new[] { GuideHost.Ref("John 1:1"), GuideHost.Ref("John 1:1-2") }, new string[0]));
			hymns.Media.Add(new MediaMetadata("flesh", "Word Made Flesh", new[] { GuideHost.Ref("John 1:14") }, new string[0]));
			// Only Thy Word gets a description, which export places right after its title.
			hymns.Media[1].Descriptions.Add(new LocalizedRichText(Culture.Current.LanguageName, GuideHost.Text("A psalm of the word")));
			// An image resource tied to John 1:1, which the music export must not include.
			host.Add(new MediaResource("PICTURES"), "Pictures", "media.image").Media.Add(new MediaMetadata("scroll", "A Scroll", new[] { GuideHost.Ref("John 1:1") }, new string[0]));

			var section = GuideHost.Run(new MusicSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.ResourceLists, host.UserPreferencesManager.UserPreferences), new BibleReferenceGuideKey(GuideHost.Ref("John 1:1")));

			var exported = section.ExportToRichText(new Size(600, 800)).ToList();
			// Two links, both to HYMNS: the John 1:14 hymn and the picture are left out.
			Assert.Equal(new[] { "HYMNS", "HYMNS" }, exported.OfType<RichTextResourceLink>().Select(l => l.ResourceId));
			// The Music heading comes first, then Thy Word with its description, then In the
			// Beginning, even though Thy Word was added second.
			Assert.Equal("MusicThy WordA psalm of the wordIn the Beginning", Plain(exported));
			Assert.False(section.SupportsKey(WordGuideKey.Create("hymn", Culture.Current.LanguageName)));
		}

		[Fact]
		public void LemmaSectionsTakeOnlyKeysWithALemma()
		{
			var host = new GuideHost();
			var sections = new GuideSection[]
			{
				new UsageSummarySection(host.ResourceManager, host.LibraryCatalog, host.ResourceLists, host.ReverseInterlinearManager),
				new PrepositionUsageSection(host.ResourceManager, host.LibraryCatalog, host.ResourceLists, host.ReverseInterlinearManager, host.TransliterationManager, host.UserPreferencesManager.UserPreferences),
			};
			// A word key with no lemma is rejected by both sections.
			Assert.All(sections, section => Assert.False(section.SupportsKey(WordGuideKey.Create("λόγος", s_greek))));
			Assert.All(sections, section => Assert.True(section.SupportsKey(new WordGuideKey { Lemma = Lemma(s_greek, "λόγος"), WordLanguage = s_greek })));
			// A Bible reference key is rejected even though it carries a passage.
			Assert.All(sections, section => Assert.False(section.SupportsKey(new BibleReferenceGuideKey(GuideHost.Ref("John 1:1")))));
		}

		/// <summary>
		/// A host whose library holds three books on John 1 (one of them the user's own) and one on John 3.
		/// </summary>
		static GuideHost CreateLibraryHost()
		{
			var host = new GuideHost();
			// Each book gets one article at its reference: MON1 and GRAM are on John 1, and MON3
			// is on John 3.
			foreach (string[] book in new[] { new[] { "MON1", "text.monograph", "John 1:5" }, new[] { "GRAM", "text.monograph.grammar", "John 1:14" }, new[] { "MON3", "text.monograph", "John 3:16" } })
				host.Add(new Resource(book[0]), "Book " + book[0], book[1]).AddArticle("a", "On " + book[2], GuideHost.Text("About " + book[2]), GuideHost.Ref(book[2]));
			var personal = new Resource("PB");
			personal.AddArticle("a", "Notes", GuideHost.Text("My notes on John 1"));
			// PB is put straight into the catalog with record id 99, the id the "Mine" collection
			// names. It is also added to the personal book index.
			host.LibraryCatalog.AddResource(new ResourceInfo { ResourceId = "PB", RecordId = 99, Title = "My Book", Type = "text.monograph", IsAvailable = true });
			host.ResourceManager.AddResource(personal);
			host.PersonalBookIndex.IndexedResources.Add(personal);
			// The catalog's guide searcher reference is set to the key the tests run for.
			host.LibraryCatalog.GuideSearcherReference = GuideHost.Ref("John 1:1");
			return host;
		}

		[Fact]
		public void CollectionsFindTheBooksOnTheChapterAndKeepTheChosenCollection()
		{
			var host = CreateLibraryHost();
			// "Mine" holds PB and MON3.
			host.ResourceCollectionManager.AddResourceCollection(new ResourceCollectionInfo("mine", "Mine", new long[] { 99, host.LibraryCatalog.GetResourceInfo("MON3", ResourceFieldSet.None).Value.RecordId }));

			var section = GuideHost.Run(new CollectionsSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.PersonalBookIndex, host.ResourceCollectionManager), new BibleReferenceGuideKey(GuideHost.Ref("John 1:1")));

			// The ids are sorted because only the set is checked: the two catalog books on John 1,
			// not MON3 or PB.
			Assert.Equal(new[] { "GRAM", "MON1" }, section.ResourceLinkCollection.Items.Select(l => l.ResourceId).OrderBy(id => id));
			// Export gives one tab per found book.
			Assert.Equal(2, section.ExportToRichText(new Size(600, 800)).OfType<RichTextTab>().Count());

			section.SettingsOpen = true;
			section.CollectionSelector.RefreshResourceListProviders();
			section.CollectionSelector.SelectedItem = section.CollectionSelector.ResourceListProviders.Single(p => p.Title == "Mine");
			section.SettingsOpen = false;
			// Under "Mine", PB is the only result; MON3, though in the collection, is on John 3.
			Assert.Equal("PB", section.ResourceLinkCollection.Items.Single().ResourceId);

			var copy = GuideHost.Run(new CollectionsSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.PersonalBookIndex, host.ResourceCollectionManager), section.Key, GuideHost.Save(section, GuideSectionXmlOptions.None));
			// The restored copy shows the collection title as its subtitle.
			Assert.Equal("Mine", copy.Subtitle);
			Assert.Equal("PB", copy.ResourceLinkCollection.Items.Single().ResourceId);
			Assert.False(section.SupportsKey(WordGuideKey.Create("word", Culture.Current.LanguageName)));
		}

		[Fact]
		public void CollectionsShowTenBooksThenTheRestOnMore()
		{
			var host = CreateLibraryHost();
			// Ten more books on John 1:2 raise the number of matching books to 12.
			for (int i = 0; i < 10; i++)
				host.Add(new Resource("MORE" + i), "More " + i, "text.monograph").AddArticle("a", "On John 1:2", GuideHost.Text("About John 1:2"), GuideHost.Ref("John 1:2"));

			var section = GuideHost.Run(new CollectionsSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.PersonalBookIndex, host.ResourceCollectionManager), new BibleReferenceGuideKey(GuideHost.Ref("John 1:1")));
			// The first pass stops at 10 and leaves more available; ContinueWork brings in the
			// remaining 2.
			Assert.Equal(new object[] { 10, true }, new object[] { section.ResourceLinkCollection.Items.Count(), section.CanContinue });

			section.ContinueWork();
			Assert.Equal(new object[] { 12, false }, new object[] { section.ResourceLinkCollection.Items.Count(), section.CanContinue });
		}

		[Fact]
		public void GrammarsFindOnlyTheGrammarsOnTheChapter()
		{
			var host = CreateLibraryHost();

			var section = GuideHost.Run(new GrammarsSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.PersonalBookIndex, host.ResourceCollectionManager), new BibleReferenceGuideKey(GuideHost.Ref("John 1:1")));

			// Only GRAM is found, even though MON1 is also on John 1, because the section takes
			// grammars only.
			Assert.Equal("GRAM", section.ResourceLinkCollection.Items.Single().ResourceId);
			Assert.Equal("Book GRAM", section.ResourceLinkCollection.Items.Single().ResourceTitle);
		}

		/// <summary>
		/// The section as RegisterSections makes it for the name: apparatus by resource type, visualizations by trait.
		/// </summary>
		static CommentariesSection CreateCommentariesVariant(GuideHost host, string name)
		{
			// Apparatus filters by resource type and Visualizations by trait; any other name gets
			// both lists empty.
			var types = name == "Apparatus" ? ListUtility.CreateReadOnlyCollection("text.monograph.critical-apparatus.bible") : ListUtility.CreateReadOnlyCollection<string>();
			var traits = name == "Visualizations" ? ListUtility.CreateReadOnlyCollection("visualization") : ListUtility.CreateReadOnlyCollection<string>();
			return new CommentariesSection(host.ResourceCollectionManager, host.ResourceManager, host.LibraryCatalog, host.KeyLinkManager, host.ResourceLists, name, name, name, name, types, traits);
		}

		static void AddLinked(GuideHost host, string id, string type, params string[] traits)
		{
			// Adds a resource with the given type and traits, plus one article on John 1:1 linked
			// to that verse.
			host.Link(GuideHost.Ref("John 1:1"), host.Add(new Resource(id), "Title " + id, type, traits).AddArticle("a", "John 1:1", GuideHost.Text("On John 1:1 in " + id), GuideHost.Ref("John 1:1")));
		}

		[Fact]
		public void ApparatusShowsAPageOfApparatusesThenTheRestAndKeepsRemovedOnesOut()
		{
			var host = new GuideHost();
			AddLinked(host, "CMT", "text.monograph.commentary.bible");
			// Eight apparatuses plus one commentary that the Apparatus variant must skip.
			foreach (int n in Enumerable.Range(1, 8))
				AddLinked(host, "APP" + n, "text.monograph.critical-apparatus.bible");

			var section = GuideHost.Run(CreateCommentariesVariant(host, "Apparatus"), new BibleReferenceGuideKey(GuideHost.Ref("John 1:1")));

			// The first page shows 6; continuing adds the remaining 2, in the order they were
			// added.
			Assert.Equal(6, section.ResourceLinkCollection.Items.Count);
			Assert.True(section.CanContinue);
			section.ContinueWork();
			Assert.Equal(Enumerable.Range(1, 8).Select(n => "APP" + n), section.ResourceLinkCollection.Items.Select(l => l.ResourceId));
			Assert.False(section.CanContinue);

			// Items[2] is APP3; removing it marks the section as needing a save.
			section.RemoveSelectedResultsBehavior.Execute(section.ResourceLinkCollection.Items[2]);
			Assert.True(section.NeedsSaving);
			var copy = GuideHost.Run(CreateCommentariesVariant(host, "Apparatus"), section.Key, GuideHost.Save(section, GuideSectionXmlOptions.IncludeResults));
			// A refresh searches again from the restored state, and APP3 stays out, which leaves
			// 7.
			copy.RefreshBehavior.Execute(null);
			Assert.Equal(new[] { "APP1", "APP2", "APP4", "APP5", "APP6", "APP7", "APP8" }, copy.ResourceLinkCollection.Items.Select(l => l.ResourceId));
		}

		[Fact]
		public void VisualizationsShowOnlyTheResourcesWithTheVisualizationTrait()
		{
			var host = new GuideHost();
			AddLinked(host, "CMT", "text.monograph.commentary.bible");
			// Only VIS carries the visualization trait; CMT and APP match by type only, so they
			// are left out.
			AddLinked(host, "VIS", "text.monograph", "visualization");
			AddLinked(host, "APP", "text.monograph.critical-apparatus.bible");

			var section = GuideHost.Run(CreateCommentariesVariant(host, "Visualizations"), new BibleReferenceGuideKey(GuideHost.Ref("John 1:1")));

			Assert.Equal("VIS", section.ResourceLinkCollection.Items.Single().ResourceId);
			Assert.Equal(new[] { "VIS" }, section.ExportToRichText(new Size(600, 800)).OfType<RichTextResourceLink>().Select(l => l.ResourceId));
		}
	}
}
