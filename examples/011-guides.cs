// 011: the host's part for the guide sections: a user's services with a Bible, two commentaries, a lexicon and a
// reverse interlinear; the sections registered; a passage guide for John 1:1 and a word study of λόγος, each section
// run on this thread; what each found, as it exports it to rich text.
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DataTypes.Specific;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources.ReverseInterlinear;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.RichText;
using Sytato.RichText.Conversions;
using Sytato.Utility;
using Sytato.Utility.Threading;

// Builds an in-memory library for one user. Each resource is entered in the catalog, the resource
// manager and the library index, and its articles are tied by key links to a Bible reference or a
// Greek word. A reverse interlinear aligns the English verse with Greek lemmas, and resource lists
// record it and a Greek New Testament for that language. The guide sections are then registered,
// and two guide documents are built: one keyed by John 1:1 and one by a lemma. Each guide gets
// copies of the named sections that support its key, and each section's content is exported to
// rich text and flattened to plain text.
var services = DigitalLibraryServices.CreateForUser(new User("guides-example"));
// ParseReferences returns parse results; the first one's Reference is cast to BibleReference,
// which throws if it is some other kind of reference.
var john = (BibleReference) CommonDataTypes.Bible.CurrentCultureFormatInfo.ParseReferences("John 1:1")[0].Reference;
var greek = new LanguageName("el");
var lemmas = new LemmaDataType("Lemma");
// The lemma uses the "default" analysis, the same string used below for the interlinear's Greek
// analysis and its aligned lemmas.
var lemma = lemmas.CreateReference(greek, "λόγος", "default");
// The add function captures this counter and pre-increments it on each call, so record ids run 1,
// 2, 3 and so on in the order resources are added.
long record = 0;
// Registers one resource in three places: a catalog entry with its title and type, the resource
// manager, and the library index. It returns the same resource so AddArticle can be chained onto
// the call.
Func<Resource, string, string, Resource> add = (resource, title, type) => {
	services.LibraryCatalog.AddResource(new ResourceInfo { ResourceId = resource.ResourceId, RecordId = ++record, Title = title, AbbreviatedTitle = title, Type = type, IsAvailable = true });
	services.ResourceManager.AddResource(resource);
	services.LibraryIndex.IndexedResources.Add(resource);
	return resource;
};
// Wraps a string as a one-run rich-text list for short article bodies.
Func<string, List<RichTextElement>> text = s => new List<RichTextElement> { new RichTextRun { Text = s } };
var bible = add(new Resource("SEB") { DataType = CommonDataTypes.Bible }, "Sample English Bible", "text.monograph.bible");
// John 1:1 with a cross-reference footnote to Genesis 1:1
var genesis = (BibleReference) CommonDataTypes.Bible.CurrentCultureFormatInfo.ParseReferences("Genesis 1:1")[0].Reference;
bible.MilestoneIndexes.Add(new ResourceMilestoneIndex(ResourceMilestoneKind.DataType, CommonDataTypes.Bible));
var verseGenesis = bible.AddArticle("gn1.1", "Genesis 1:1", new List<RichTextElement> { new RichTextField("bible"), new RichTextRun { Text = "In the beginning God created the heavens and the earth." }, new RichTextEndElement() }, genesis);
// The key link maps Genesis 1:1 to the span from the article's start position to the end of its
// text range. Each article added below is linked the same way.
services.KeyLinkManager.AddKeyLink(genesis, new ResourceMilestoneRange(verseGenesis.Position, verseGenesis.TextRange.End));
// The footnote article has no reference of its own. Its body is a reference element to Genesis 1:1
// that wraps the label "Ge 1:1", closed by its end element.
var note = bible.AddArticle("note-a", "Note", new List<RichTextElement> { new RichTextReference { Reference = genesis }, new RichTextRun { Text = "Ge 1:1" }, new RichTextEndElement() });
// The verse has two fields: the text, and a crossref field whose popup link names the resource
// "SEB" and the note's saved position. The final two end elements close the link and then the
// crossref field.
var verse = bible.AddArticle("jn1.1", "John 1:1", new List<RichTextElement> { new RichTextField("bible"), new RichTextRun { Text = "In the beginning was the Word, and the Word was with God." }, new RichTextRun { Text = " " }, new RichTextEndElement(),
	new RichTextField("crossref"), new Sytato.DigitalLibrary.RichText.RichTextResourcePopupLink { ResourceId = "SEB", Position = note.Position.SaveToString() }, new RichTextRun { Text = "a" }, new RichTextEndElement(), new RichTextEndElement() }, john);
services.KeyLinkManager.AddKeyLink(john, new ResourceMilestoneRange(verse.Position, verse.TextRange.End));
// Each commentary gets one article linked to John 1:1, so that reference ends up with several key
// links: the verse, both commentaries and the interlinear's verse.
foreach (var id in new[] { "NICNT", "WBC" }) {
	var article = add(new Resource(id), id + " on John", "text.monograph.commentary.bible").AddArticle("1", "John 1:1", text("On the Word (" + id + ")"), john);
	services.KeyLinkManager.AddKeyLink(john, new ResourceMilestoneRange(article.Position, article.TextRange.End));
}
var lexicon = add(new Resource("BDAG"), "Greek Lexicon", "text.monograph.lexicon").AddArticle("logos", "λόγος", text("λόγος: word, saying, message"));
// The lexicon entry is linked by word and language instead of by a Bible reference.
services.KeyLinkManager.AddKeyLink("λόγος", greek, new ResourceMilestoneRange(lexicon.Position, lexicon.TextRange.End));
var interlinear = new ReverseInterlinearResource("RI-SEB", "SEB", new LanguageName("en"), new[] { greek }) { DataType = CommonDataTypes.Bible };
interlinear.Analyses[greek] = "default";
// Each entry is split on ':' into the translation word, the Greek form and the lemma. For example,
// "Word:λόγος:λόγος" at index 3 becomes container 3, holding original word λόγος with lemma λόγος
// and translation word "Word".
interlinear.AddVerse(john, new[] { "In:Ἐν:ἐν", "beginning:ἀρχῇ:ἀρχή", "was:ἦν:εἰμί", "Word:λόγος:λόγος" }.Select((w, i) => w.Split(':')).Select((w, i) => new TextAlignmentContainer(i,
	new[] { new TextAlignmentOriginalWord(w[1], " ", i, new[] { lemmas.CreateReference(greek, w[2], "default") }, null, null) },
	new TextAlignmentTranslationWord(w[0]))));
var riAdded = add(interlinear, "SEB Reverse Interlinear", "lbx.reverse-interlinear");
var verseOriginal = interlinear.AddArticle("jn1.1", "John 1:1", text("Ἐν ἀρχῇ ἦν ὁ λόγος"), john);
services.KeyLinkManager.AddKeyLink(john, new ResourceMilestoneRange(verseOriginal.Position, verseOriginal.TextRange.End));
// The catalog info for RI-SEB gets Greek as its languages and goes into the reverse-interlinear
// list; the Greek New Testament below is treated the same way.
var infoInterlinear = services.LibraryCatalog.GetResourceInfo("RI-SEB", ResourceFieldSet.None).Value;
infoInterlinear.Languages = new[] { greek };
services.ResourceLists.ReverseInterlinears.Add(infoInterlinear);
// a Greek New Testament with morphology makes the word-by-word section available
var greekBible = add(new Resource("SBLGNT"), "SBL Greek New Testament", "text.monograph.bible");
var infoGreek = services.LibraryCatalog.GetResourceInfo("SBLGNT", ResourceFieldSet.None).Value;
infoGreek.Languages = new[] { greek };
services.ResourceLists.MorphResources.Add(infoGreek);
// Greek maps to this interlinear as the preferred one, and the interlinear is also handed to the
// reverse interlinear manager.
services.ResourceLists.PreferredReverseInterlinears[greek] = interlinear;
services.ReverseInterlinearManager.AddReverseInterlinear(interlinear);

var library = new GuideLibrary();
// Registration fills library.Sections using services built from the same catalog, key links and
// resource lists set up above.
SectionsUtility.RegisterSections(services, library, new ResourceListProviderManager(), new ResourceListServices(services.LibraryCatalog, services.KeyLinkManager, services.ResourceLists, services.ResourceCollectionManager));
Console.WriteLine("registered: " + string.Join(", ", library.Sections.Select(s => s.Name)));

// The word key names the English word "Word" and carries the Greek lemma, with SEB as the resource
// it came from.
var wordKey = WordGuideKey.Create("Word", new LanguageName("en"));
wordKey.Lemma = lemma;
wordKey.SourceResourceId = "SEB";
// Each guide document gets its own work group, and its sections start work on that group.
foreach (var guide in new[] { new GuideDocument("passage", new BibleReferenceGuideKey(john), new AsyncWorkGroup()), new GuideDocument("word", wordKey, new AsyncWorkGroup()) }) {
	Console.WriteLine();
	Console.WriteLine("guide for {0}:", guide.Key is BibleReferenceGuideKey ? "John 1:1" : "the word λόγος");
	// Sections are looked up by name in this fixed order. A name that was not registered, or a
	// section that does not support the guide's key, is skipped, so each guide prints only the
	// sections that apply to it.
	foreach (var name in new[] { "Commentaries", "CrossReferences", "WordByWord", "GreekWords", "OriginalLanguageDefinition", "TextualSearches" }) {
		var registered = library.Sections.FirstOrDefault(s => s.Name == name);
		if (registered == null || !registered.SupportsKey(guide.Key))
			continue;
		// The guide receives a copy with a unique section name, not the registered section, so
		// each guide has its own instance.
		var section = registered.Copy(GuideSectionXmlOptions.CopyWithUniqueSectionName);
		section.AddTo(guide);
		// HasContent is checked straight after StartWork, with no wait in between.
		section.StartWork(guide.WorkGroup);
		string found = "(nothing)";
		// The export is sized 600 by 800 and its CRLF line breaks become " | ". A section without
		// content prints "(nothing)".
		if (section.HasContent) {
			// Some exports draw graphs with WPF, which Mono lacks.
			try { found = RichTextToPlainText.Convert(section.ExportToRichText(new System.Windows.Size(600, 800)).ToList()).Replace("\r\n", " | ").Trim(); }
			catch (System.IO.FileNotFoundException) { found = "found something; its export draws with WPF"; }
		}
		Console.WriteLine("  {0}: {1}", section.Title, found);
	}
}
