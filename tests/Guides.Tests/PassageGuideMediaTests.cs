/*
 * Runs the passage-guide sections built on topical headwords, preaching themes, illustrations,
 * handouts, biblical things, places, people, media and version comparison. Each runs against a
 * GuideHost filled with just enough resources, milestones and preferences to decide what is picked
 * and in what order. AddHeadwords builds the headword-indexed topical resources used by three
 * tests. The places, people and media sections are run inside Record.Exception and checked by
 * AssertNoneOrWpfMissing, so the later assertions inspect state chosen before the step that may
 * throw. Version comparison also saves its settings and reruns a fresh section from them, and the
 * last test checks which web resources become sections.
 */
using System.Collections.Generic;
using System.Linq;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Documents.Handout;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.Resources.Excerpts;
using Sytato.DigitalLibrary.Resources.LorvinixControlledVocabulary;
using Sytato.DigitalLibrary.Resources.Media;
using Sytato.DigitalLibrary.Resources.People;
using Sytato.DigitalLibrary.Resources.Places;
using Sytato.DigitalLibrary.Resources.SemanticDataResources;
using Sytato.DigitalLibrary.Resources.PreachingThemes;
using Sytato.DigitalLibrary.Resources.Things;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Xunit;

namespace Guides.Tests
{
	public class PassageGuideMediaTests
	{
		/// <summary>
		/// The passage most tests key their guide on.
		/// </summary>
		static readonly BibleReference s_john1_1 = GuideHost.Ref("John 1:1");

		/// <summary>
		/// Adds a resource whose articles each carry one headword milestone.
		/// </summary>
		static Resource AddHeadwords(GuideHost host, string id, string type, params (string Headword, string Reference)[] articles)
		{
			// The resource's title is its id. Each article's text is its headword followed by "
			// text", it is tied to the given Bible reference, and its whole text range becomes one
			// milestone in a Headword index.
			var resource = host.Add(new Resource(id), id, type);
			var index = new ResourceMilestoneIndex(ResourceMilestoneKind.Headword);
			resource.MilestoneIndexes.Add(index);
			foreach (var article in articles)
				index.Milestones.Add(new ResourceMilestone(resource.AddArticle(article.Headword, article.Headword, GuideHost.Text(article.Headword + " text"), GuideHost.Ref(article.Reference)).TextRange, new[] { article.Headword }));
			return resource;
		}

		/// <summary>
		/// Mono has no PresentationCore: a step that names a WPF type fails when it is loaded, and nothing else may.
		/// </summary>
		static void AssertNoneOrWpfMissing(System.Exception error)
		{
			// Any other exception fails the assertion, with its text shown as the message.
			Assert.True(error == null || error is System.TypeLoadException || error is System.IO.FileNotFoundException, error?.ToString());
		}

		[Fact]
		public void TopicsGatherTheHeadwordsOfTopicalArticlesOnThePassage()
		{
			var host = new GuideHost();
			// Grace lies on Romans 1:7, off the key, and OTHER's Beginning, though on John 1:1, is
			// expected absent from the words.
			AddHeadwords(host, "LLS:23.0.3", "text.monograph.topical", ("Grace", "Romans 1:7"), ("Word, The", "John 1:1"));
			AddHeadwords(host, "LLS:23.0.4", "text.monograph.topical", ("Light", "John 1:1-5"));
			AddHeadwords(host, "LLS:23.0.2", "text.monograph.topical", ("The Word", "John 1"));
			AddHeadwords(host, "OTHER", "text.monograph.topical", ("Beginning", "John 1:1"));

			var section = GuideHost.Run(new TopicsSection(host.ResourceManager, host.KeyLinkManager, host.LibraryCatalog, host.LibraryIndex, host.PersonalBookIndex, host.ResourceLists, host.UserPreferencesManager.UserPreferences), new BibleReferenceGuideKey(s_john1_1));

			Assert.True(section.HasContent);
			// Expected words are Light (John 1:1-5) and Word, The; LLS:23.0.2's The Word is
			// expected under the same word as LLS:23.0.3's Word, The, so the selected word lists
			// both resources.
			Assert.Equal(new[] { "Light", "Word, The" }, section.Words.Select(w => w.Content));
			Assert.Equal("Word, The", section.SelectedResourceWordTitle);
			Assert.Equal(new[] { "LLS:23.0.2", "LLS:23.0.3" }, section.SelectedResourceWord.Items.Select(l => l.ResourceId).OrderBy(id => id));
		}

		[Fact]
		public void PreachingThemesLinkTheAvailablePrimaryArticlesOfTheThemesOnThePassage()
		{
			var host = new GuideHost();
			// The themes resource is set on ResourceLists as well as added to the host.
			var themes = host.ResourceLists.PreachingThemes = host.Add(new PreachingThemesResource("PT"), "Preaching Themes", "zenmevio.preachingthemes");
			var sermons = host.Add(new Resource("SERMONS"), "Sermons", "text.monograph.sermons");
			var word = new PreachingTheme("The Word made flesh", new[] { GuideHost.Ref("John 1:1-14") });
			var faith = new PreachingTheme("Faith", new[] { GuideHost.Ref("Romans 1:17") });
			themes.Themes.AddRange(new[] { word, faith });
			// s1 and s2 go to the Word theme, s2 as Secondary, and s3 goes to Faith. Faith's
			// Romans 1:17 misses the passage; only the Word theme is expected, and of its articles
			// only the primary s1 is linked.
			foreach (string article in new[] { "s1", "s2", "s3" })
			{
				sermons.AddArticle(article, article, GuideHost.Text("Sermon " + article));
				(article == "s3" ? faith : word).Resources.Add(new PreachingThemeResourceReference("SERMONS", article, article == "s2" ? ResourceRelevance.Secondary : ResourceRelevance.Primary));
			}

			var section = GuideHost.Run(new PreachingThemesSection(host.ResourceManager, host.LibraryCatalog, host.ResourceLists, host.UserPreferencesManager.UserPreferences), new BibleReferenceGuideKey(s_john1_1));

			Assert.Equal(new[] { "The Word made flesh" }, section.Words.Select(w => w.Content));
			Assert.Equal("The Word made flesh", section.SelectedResourceWordTitle);
			Assert.Equal(sermons.GetDisplayArticle("s1").Position, section.SelectedResourceWord.Items.Single().ResourcePosition);
		}

		[Fact]
		public void IllustrationsAreFoundUnderTheTopicalBibleHeadwordsOfThePassage()
		{
			var host = new GuideHost();
			// TB's Light headword covers John 1:4-5 and so the key John 1:5; Grace on Romans 1:7
			// does not.
			var bible = AddHeadwords(host, "TB", "text.monograph.topical", ("Light", "John 1:4-5"), ("Grace", "Romans 1:7"));
			host.ResourceLists.TopicalBibles.Add(host.LibraryCatalog.GetResourceInfo("TB", ResourceFieldSet.None).Value);
			var illustrations = host.Add(new Resource("ILL"), "Illustrations", "text.monograph.illustrations");
			// The first and third illustration titles contain light, the second does not.
			foreach (string title in new[] { "A light in the dark", "Grace abounding", "The light of the world" })
				illustrations.AddArticle(title, title, GuideHost.Text("Once upon a time"));
			// TB and ILL are placed in their ResourceLists categories, TopicalBibles and
			// SermonIllustrations.
			host.ResourceLists.SermonIllustrations.Add(host.LibraryCatalog.GetResourceInfo("ILL", ResourceFieldSet.None).Value);

			var section = GuideHost.Run(new IllustrationsSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.PersonalBookIndex, host.ResourceLists, host.UserPreferencesManager.UserPreferences), new BibleReferenceGuideKey(GuideHost.Ref("John 1:5")));

			Assert.Equal(new[] { "Light" }, section.Words.Select(w => w.Content));
			// Only Light is expected as a word, and its illustrations are articles 0 and 2, the
			// two titled with light.
			Assert.Equal(new[] { illustrations.Articles[0].Position, illustrations.Articles[2].Position }, section.SelectedResourceWord.Items.Select(l => l.ResourcePosition));
		}

		[Fact]
		public void HandoutDraftsTheTextAndExcerptsOfThePassageBesideTheSavedHandouts()
		{
			var host = new GuideHost();
			// The first verse puts its number "1 " outside the bible field, and only the text
			// inside the field is expected in the drafted handout.
			host.ResourceLists.PrimaryBible = host.Add(new Resource("BIBLE"), "Bible", "text.monograph.bible");
			host.ResourceLists.PrimaryBible.AddArticle("j1", "John 1:1", new RichTextElement[] { new RichTextRun { Text = "1 " }, new RichTextField("bible"), new RichTextRun { Text = "In the beginning was the Word" }, new RichTextEndElement() }, s_john1_1);
			host.ResourceLists.PrimaryBible.AddArticle("j2", "John 1:2", GuideHost.Text("He was in the beginning"), GuideHost.Ref("John 1:2"));
			var excerpts = host.ResourceLists.Excerpts = host.Add(new ExcerptsResource("EXC"), "Excerpts", "excerpts");
			// e1 spans John 1:1-3 and is expected in the draft by its content On the Word; e2 on
			// Romans 1:17 is not.
			excerpts.Excerpts.Add(new Excerpt("e1", GuideHost.Text("Logos"), GuideHost.Text("On the Word"), GuideHost.Text("Some book"), GuideHost.Ref("John 1:1-3")));
			excerpts.Excerpts.Add(new Excerpt("e2", GuideHost.Text("Faith"), GuideHost.Text("On faith"), GuideHost.Text("Some book"), GuideHost.Ref("Romans 1:17")));
			// Two saved handouts, each with an id and reference equal to its text; only John 1 is
			// expected to be listed for the key John 1:1.
			foreach (string reference in new[] { "John 1", "Romans 1" })
				host.DocumentManager.AddDocument(new HandoutDocument(reference, new HandoutData(reference, reference, null, null, System.DateTime.Today, new List<HandoutItem>().AsReadOnly(), HandoutPrintSettings.Default, new[] { GuideHost.Ref(reference) })));

			var section = GuideHost.Run(new HandoutSection(host.DocumentManager, host.LicenseManager, host.ResourceManager, host.LibraryIndex, host.LibraryCatalog, host.ResourceLists, host.UserPreferencesManager.UserPreferences), new BibleReferenceGuideKey(s_john1_1));

			Assert.Equal(new[] { "John 1" }, section.Handouts.Select(h => h.DocumentId));
			// Every item of the new handout is cast to TextExcerptHandoutItem, so an item of any
			// other kind would throw here.
			var items = section.NewHandout.Items.Cast<TextExcerptHandoutItem>().Select(i => string.Concat(i.Content.OfType<RichTextRun>().Select(r => r.Text)));
			Assert.Equal(new[] { "In the beginning was the Word", "On the Word" }, items);
		}

		[Fact]
		public void BiblicalThingsRankTheThingsOfThePassageAndShowTheFirstThree()
		{
			var host = new GuideHost();
			// Light has three references, two of them in John 1; Word has two, both on John 1:1;
			// Darkness and Beginning have one each on it; Bread is on John 6:35.
			var things = host.ResourceLists.BiblicalThings = host.Add(new ThingsResource("THINGS"), "Biblical Things", "lbx.biblicalthings");
			things.Objects.Add(new Realia("light", "Light", new[] { s_john1_1, GuideHost.Ref("John 1:4"), GuideHost.Ref("Genesis 1:3") }));
			things.Objects.Add(new Realia("word", "Word", new[] { s_john1_1, GuideHost.Ref("John 1:1") }));
			foreach (string label in new[] { "Darkness", "Beginning", "Bread" })
				things.Objects.Add(new Realia(label.ToLowerInvariant(), label, new[] { label == "Bread" ? GuideHost.Ref("John 6:35") : s_john1_1 }));

			var section = GuideHost.Run(new BiblicalThingsSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.ResourceLists, host.UserPreferencesManager.UserPreferences), new BibleReferenceGuideKey(s_john1_1));

			// The expected ranking is Word, Beginning, Darkness as the three primary items and
			// Light as the one additional item, with Bread left out.
			Assert.Equal(new[] { "Word", "Beginning", "Darkness" }, section.PrimaryItems.Select(i => i.Realia.PrimaryLabel));
			Assert.Equal("Light", section.AdditionalItems.Single().Realia.PrimaryLabel);
			// Each primary item is loaded and its info begins with a run holding its label.
			Assert.True(section.PrimaryItems.All(i => i.IsLoaded && i.Info.OfType<RichTextRun>().First().Text == i.Realia.PrimaryLabel));
		}

		[Fact]
		public void BiblicalPlacesRankThePlacesOfThePassageAndShareTheirMapsOut()
		{
			var host = new GuideHost();
			var places = host.ResourceLists.BiblicalPlaces = host.Add(new PlacesResource("PLACES"), "Biblical Places", "lbx.biblicalplaces");
			var maps = host.Add(new MapsResource("MAPS"), "Maps", "lbx.biblicalplacesmaps");
			host.ResourceLists.BiblicalPlacesMaps.Add(maps);
			// Map both covers jordan and bethany on John 1:28; map river covers only jordan, on
			// Joshua 3:1.
			var passage = GuideHost.Ref("John 1:28");
			maps.Maps.Add(new Map("both", "Beyond the Jordan", new[] { "jordan", "bethany" }, new[] { passage }));
			maps.Maps.Add(new Map("river", "The Jordan", new[] { "jordan" }, new[] { GuideHost.Ref("Joshua 3:1") }));
			// Jordan is on John 1:28 and John 3:26, Bethany only on John 1:28, and Jerusalem only
			// on John 1:19, which misses the key.
			foreach (string label in new[] { "Jordan", "Bethany", "Jerusalem" })
				places.Objects.Add(new Place(label.ToLowerInvariant(), label, label == "Jerusalem" ? new[] { GuideHost.Ref("John 1:19") } : label == "Jordan" ? new[] { passage, GuideHost.Ref("John 3:26") } : new[] { passage }));
			// Built outside the Run call so the section can still be inspected if Run throws.
			var section = new BiblicalPlacesSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.ResourceLists, host.UserPreferencesManager.UserPreferences);

			// Loading each place's maps names BitmapSource, which Mono lacks: that last step fails there, after the places and maps are chosen.
			var error = Record.Exception(() => GuideHost.Run(section, new BibleReferenceGuideKey(passage)));

			AssertNoneOrWpfMissing(error);
			// Bethany comes before Jordan, and each place receives exactly one map, both to
			// Bethany and river to Jordan, so no map appears twice.
			Assert.Equal(new[] { "Bethany", "Jordan" }, section.PrimaryItems.Select(i => i.Place.PrimaryLabel));
			Assert.Equal(new[] { "both", "river" }, section.PrimaryItems.Select(i => ((BiblicalPlacesMapReference) i.Media.Single().Reference).MapId));
		}

		[Fact]
		public void BiblicalPeopleRankThePeopleOfThePassageAndGiveEachDiagramToOne()
		{
			var host = new GuideHost();
			var people = host.ResourceLists.BiblicalPeople = host.Add(new PeopleResource("PEOPLE"), "Biblical People", "lbx.biblicalpeople");
			var diagrams = host.ResourceLists.BiblicalPeopleDiagrams = host.Add(new PeopleDiagramsResource("DIAGRAMS"), "Diagrams", "lbx.biblicalpeoplediagrams");
			// One diagram, brothers, holds nodes for andrew and simon over John 1:40-42.
			diagrams.Diagrams.Add(new BiblicalDiagramModel("brothers", "Brothers", new[] { new BiblicalDiagramNodeModel("andrew", true), new BiblicalDiagramNodeModel("simon", true) }, new[] { GuideHost.Ref("John 1:40-42") }));
			// Andrew has two references in the key range, Simon two plus Matthew 4:18, Messiah and
			// Jesus one each.
			people.Objects.Add(new Person("andrew", "Andrew", new[] { GuideHost.Ref("John 1:40"), GuideHost.Ref("John 1:41") }));
			people.Objects.Add(new Person("simon", "Simon", new[] { GuideHost.Ref("John 1:41"), GuideHost.Ref("John 1:42"), GuideHost.Ref("Matthew 4:18") }));
			people.Objects.Add(new Person("messiah", "Messiah", new[] { GuideHost.Ref("John 1:41") }));
			people.Objects.Add(new Person("jesus", "Jesus", new[] { GuideHost.Ref("John 1:42") }));
			var section = new BiblicalPeopleSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.ResourceLists, host.UserPreferencesManager.UserPreferences);

			// Loading a diagram draws it into a BitmapSource, which Mono lacks: that last step fails there, after the people and diagrams are chosen.
			var error = Record.Exception(() => GuideHost.Run(section, new BibleReferenceGuideKey(GuideHost.Ref("John 1:40-42"))));

			AssertNoneOrWpfMissing(error);
			// Expected primary items are Andrew, Jesus and Messiah, with Simon as the one
			// additional item; the diagram goes to Andrew alone, and Simon, though in it, gets no
			// media.
			Assert.Equal(new[] { "Andrew", "Jesus", "Messiah" }, section.PrimaryItems.Select(i => i.Person.PrimaryLabel));
			Assert.Equal("Simon", section.AdditionalItems.Single().Person.PrimaryLabel);
			Assert.Equal("brothers", ((BiblicalPeopleDiagramReference) section.PrimaryItems[0].Media.Single().Reference).DiagramName);
			Assert.Empty(section.AdditionalItems.Single().Media);
		}

		[Fact]
		public void MediaResourcesShowTheImagesOfThePassageAndItsConceptsNotYetShownBestFirst()
		{
			var host = new GuideHost();
			// Light is a biblical thing on John 1:1 and Creation a controlled-vocabulary concept
			// on John 1:1-3.
			host.ResourceLists.BiblicalThings = host.Add(new ThingsResource("THINGS"), "Biblical Things", "lbx.biblicalthings");
			host.ResourceLists.BiblicalThings.Objects.Add(new Realia("light", "Light", new[] { s_john1_1 }));
			host.ResourceLists.ControlledVocabulary = host.Add(new LorvinixControlledVocabularyResource("LCV"), "Vocabulary", "lbx.logoscontrolledvocabulary");
			host.ResourceLists.ControlledVocabulary.Objects.Add(new Concept("creation", "Creation", new[] { GuideHost.Ref("John 1:1-3") }));
			var media = host.Add(new MediaResource("MEDIA"), "Media", "media");
			// MEDIA holds five items: word and shown on John 1:1, light tagged with the thing
			// light, creation on the knowledgebase reference creation, rome on Romans 1:7. The
			// hymn sits in a separate media.music resource.
			media.Media.Add(new MediaMetadata("word", "The Word", new[] { s_john1_1 }, new string[0]));
			media.Media.Add(new MediaMetadata("light", "Light", new[] { s_john1_1 }, new[] { "light" }));
			media.Media.Add(new MediaMetadata("shown", "Shown elsewhere", new[] { s_john1_1 }, new string[0]));
			media.Media.Add(new MediaMetadata("creation", "Creation", new[] { Sytato.DataTypes.CommonDataTypes.BibleKnowledgebase.CreateReference("creation") }, new string[0]));
			media.Media.Add(new MediaMetadata("rome", "Rome", new[] { GuideHost.Ref("Romans 1:7") }, new string[0]));
			host.Add(new MediaResource("HYMNS"), "Hymns", "media.music").Media.Add(new MediaMetadata("hymn", "A Hymn", new[] { s_john1_1 }, new string[0]));
			// The guide is built by hand instead of through GuideHost.Run so its used-media set
			// can be seeded before the section is added.
			var guide = new GuideDocument("guide", new BibleReferenceGuideKey(s_john1_1), new Sytato.Utility.Threading.AsyncWorkGroup());
			// shown is marked as already used in this guide.
			guide.MediaManager.UnsafeGetUsedMediaSet().Add(new ResourceMediaReference("MEDIA", "shown", 0));
			var section = new MediaResourcesSection(host.ResourceManager, host.LibraryCatalog, host.LibraryIndex, host.ResourceLists, host.UserPreferencesManager.UserPreferences);
			section.AddTo(guide);

			// Turning to the first page tells WPF's CommandManager, which Mono lacks: the work stops there, after the media are chosen.
			var error = Record.Exception(() => section.StartWork(guide.WorkGroup));

			AssertNoneOrWpfMissing(error);
			// Three media are expected, the current page holds one item, light, and the used set
			// grows from 1 to 4, the seeded entry plus the three chosen.
			Assert.Equal(3, section.TotalMedia);
			Assert.Equal("light", ((ResourceMediaReference) section.CurrentPage.Single().Reference).MediaPath);
			Assert.Equal(4, guide.MediaManager.UnsafeGetUsedMediaSet().Count);
		}

		[Fact]
		public void VersionComparisonMeasuresTheTopBiblesGroupsTheSameTextAndKeepsItsSettings()
		{
			var host = new GuideHost();
			// BIBLE1 and BIBLE2 share both verses, BIBLE3 differs in John 1:2, and BIBLE2 is the
			// one Bible not made preferred.
			foreach (var bible in new[] { ("BIBLE1", "In the beginning was the Word", "The same was in the beginning"), ("BIBLE2", "In the beginning was the Word", "The same was in the beginning"), ("BIBLE3", "In the beginning was the Word", "This one was with God at the start") })
			{
				var resource = host.Add(new Resource(bible.Item1), bible.Item1, "text.monograph.bible");
				resource.AddArticle("1", "1", GuideHost.Text(bible.Item2), GuideHost.Ref("John 1:1"));
				resource.AddArticle("2", "2", GuideHost.Text(bible.Item3), GuideHost.Ref("John 1:2"));
				if (bible.Item1 != "BIBLE2")
					host.KeyLinkManager.PreferredResourceIds.Add(bible.Item1);
			}
			// Only Bibles are compared: a prioritized commentary is not.
			host.Add(new Resource("COMM"), "Commentary", "text.monograph.commentary.bible").AddArticle("1", "1", GuideHost.Text("The Word is Christ"), GuideHost.Ref("John 1:1-2"));
			// COMM is preferred first but is a commentary, and is expected to stay out of the
			// matrix.
			host.KeyLinkManager.PreferredResourceIds.Insert(0, "COMM");
			var key = new BibleReferenceGuideKey(GuideHost.Ref("John 1:1-2"));
			// A factory, so the rerun below gets a fresh section.
			System.Func<VersionComparisonSection> create = () => new VersionComparisonSection(host.ResourceManager, host.VersifiedResourceManager, host.LibraryCatalog, host.LibraryIndex, host.KeyLinkManager, host.ResourceLists,
				new Sytato.DigitalLibrary.ViewModels.ResourceList.ResourceListProviderManager(), new Sytato.DigitalLibrary.ViewModels.ResourceList.ResourceListServices(host.LibraryCatalog, host.KeyLinkManager, host.ResourceLists, host.ResourceCollectionManager));

			var section = GuideHost.Run(create(), key);

			// Labels are the preferred Bibles BIBLE1 and BIBLE3; BIBLE2, with the same text as
			// BIBLE1, is grouped under BIBLE1's label.
			Assert.Equal(new[] { "BIBLE1", "BIBLE3" }, section.Matrix.Labels.Select(l => l.ResourceId));
			Assert.Equal(new[] { "BIBLE1", "BIBLE2" }, section.Matrix.Labels[0].ResourceInformation.Select(t => t.ResourceId));
			// One pair of labels, whose agreement is below 100 since their second verses differ.
			Assert.True(section.PairPercentages.Single().First < 100);
			Assert.Equal(2, section.RiverGraph.Labels.Count);
			// Only settings are saved, and a fresh section run with them keeps ThreeD and again
			// computes two labels.
			section.DisplayDimensions = DisplayDimensions.ThreeD;
			var copy = GuideHost.Run(create(), key, GuideHost.Save(section, GuideSectionXmlOptions.Settings));
			Assert.Equal(DisplayDimensions.ThreeD, copy.DisplayDimensions);
			Assert.Equal(2, copy.Matrix.Labels.Count);
		}

		[Fact]
		public void WebSectionsAreMadeOnlyForTheWebResourcesQueriedByPassage()
		{
			var library = new GuideLibrary();
			var xslt = new System.Uri("http://127.0.0.1:1/x.xslt");

			// Three web resources differing only in query type and names; only the BibleReference
			// one is expected to produce a section.
			SectionsUtility.CreateWebSections(library, new Sytato.DigitalLibrary.ViewModels.ImageLoader(), new[]
			{
				new WebResource(WebResourceQueryType.LcvConcept, "concepts", "Concepts", "Concepts on the web", "http://127.0.0.1:1/?c=%QUERY%", xslt, null, null),
				new WebResource(WebResourceQueryType.BibleReference, "sermons", "Sermons", "Sermons on the passage", "http://127.0.0.1:1/?q=%QUERY%", xslt, null, null),
				new WebResource(WebResourceQueryType.None, "none", "None", "Nothing", "http://127.0.0.1:1/", xslt, null, null),
			}, new Sytato.Utility.Net.StandardHttpWebRequestFactory("Guides.Tests", new System.Net.CookieContainer()));

			Assert.Equal("Sermons", ((WebResourceSection) library.Sections.Single()).Title);
			// The passage guide template holds its own instance of that section, not the
			// library's, and it is keyed by Bible reference.
			var copy = library.PassageGuideTemplate.Sections.Single();
			Assert.NotSame(library.Sections.Single(), copy);
			Assert.Equal(GuideKeyKind.BibleReference, copy.Kind);
		}
	}
}
