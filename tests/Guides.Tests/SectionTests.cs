/*
 * Tests guide sections that run against a GuideHost populated in memory. They check which sections
 * registration keeps and in what order, how the commentaries section orders the links it finds,
 * whether that order survives a save and restore, and which guide keys each section accepts.
 * CreateHost supplies two commentaries on John 1:1 with CMT2 marked as preferred, and
 * CreateCommentaries builds the section with the commentary type as its only resource type and no
 * traits.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.RichText;
using Sytato.Utility;
using Xunit;

namespace Guides.Tests
{
	public class SectionTests
	{
		/// <summary>
		/// The only resource type CreateCommentaries gives the section, and the type CreateHost
		/// gives both commentaries, so both of them match.
		/// </summary>
		const string c_strCommentary = "text.monograph.commentary.bible";

		static readonly BibleReference s_john1_1 = GuideHost.Ref("John 1:1");

		/// <summary>
		/// A host with two commentaries on John 1:1 (the user put CMT2 first), a Bible and a lexicon.
		/// </summary>
		static GuideHost CreateHost()
		{
			var host = new GuideHost();
			// Each commentary gets exactly one article linked to John 1:1, so the two candidates
			// differ only in preference.
			foreach (string id in new[] { "CMT1", "CMT2" })
			{
				var commentary = host.Add(new Resource(id), "Commentary " + id, c_strCommentary);
				host.Link(s_john1_1, commentary.AddArticle(id + "-1", "John 1:1", GuideHost.Text("In the beginning, says " + id), s_john1_1));
			}
			// Preferring CMT2 is what puts it ahead of CMT1 in the asserted order, even though
			// CMT1 was added first.
			host.KeyLinkManager.PreferredResourceIds.Add("CMT2");
			return host;
		}

		static CommentariesSection CreateCommentaries(GuideHost host)
		{
			// The four display strings come first, then the resource types, then an empty trait
			// list; the variants in the word-study tests are built the same way.
			return new CommentariesSection(host.ResourceCollectionManager, host.ResourceManager, host.LibraryCatalog, host.KeyLinkManager, host.ResourceLists,
				"Commentaries", "Commentaries", "Commentaries on the passage", "Commentaries", ListUtility.CreateReadOnlyCollection(c_strCommentary), ListUtility.CreateReadOnlyCollection<string>());
		}

		[Fact]
		public void RegistrationKeepsOrderAndLeavesOutSectionsWithoutResources()
		{
			var host = CreateHost();
			var library = new GuideLibrary();

			// The host holds only commentaries, so sections that need other data, such as
			// Apparatus and WordByWord, are expected to be left out.
			SectionsUtility.RegisterSections(host, library, new ResourceListProviderManager(), new ResourceListServices(host.LibraryCatalog, host.KeyLinkManager, host.ResourceLists, host.ResourceCollectionManager));
			// The web section is added after registration and is expected last; its name is the
			// WebResource's second argument.
			SectionsUtility.CreateWebSections(library, new ImageLoader(), new[]
			{
				new WebResource(WebResourceQueryType.BibleReference, "web", "Web", "Results from the web", "http://127.0.0.1:1/?q=%QUERY%", new System.Uri("http://127.0.0.1:1/x.xslt"), null, null),
			}, new Sytato.Utility.Net.StandardHttpWebRequestFactory("Guides.Tests", new System.Net.CookieContainer()));

			var names = library.Sections.Select(s => s.Name).ToList();
			Assert.Contains("Commentaries", names);
			Assert.DoesNotContain("Apparatus", names);
			Assert.DoesNotContain("WordByWord", names);
			Assert.True(names.IndexOf("Lectionaries") < names.IndexOf("Commentaries") && names.IndexOf("Commentaries") < names.IndexOf("ParallelPassages"));
			Assert.Equal("web", names.Last());
			// The passage guide template is expected to hold the web section as its only section.
			Assert.Equal("web", library.PassageGuideTemplate.Sections.Single().Name);
		}

		[Fact]
		public void CommentariesFindLinksSaveThemAndRestoreThemIntoACopy()
		{
			var host = CreateHost();
			var section = GuideHost.Run(CreateCommentaries(host), new BibleReferenceGuideKey(s_john1_1));

			Assert.True(section.HasContent);
			Assert.Equal(new[] { "CMT2", "CMT1" }, section.ResourceLinkCollection.Items.Select(l => l.ResourceId));

			// The copy is made without results and then run with XML saved with results, so the
			// link order it shows comes from the saved data.
			var copy = GuideHost.Run(section.Copy(GuideSectionXmlOptions.None), section.Key, GuideHost.Save(section, GuideSectionXmlOptions.IncludeResults));

			Assert.Equal(new[] { "CMT2", "CMT1" }, ((CommentariesSection) copy).ResourceLinkCollection.Items.Select(l => l.ResourceId));
			// Export emits one resource link per result, in the same CMT2, CMT1 order.
			var exported = copy.ExportToRichText(new Size(600, 800)).OfType<RichTextResourceLink>().Select(l => l.ResourceId);
			Assert.Equal(new[] { "CMT2", "CMT1" }, exported);
		}

		[Fact]
		public void SectionsTakeOnlyKeysOfTheirGuide()
		{
			var host = CreateHost();
			Assert.False(CreateCommentaries(host).SupportsKey(WordGuideKey.Create("logos", new LanguageName("el"))));
			Assert.True(CreateCommentaries(host).SupportsKey(new BibleReferenceGuideKey(s_john1_1)));
			// An empty word with no lemma is not a key this section accepts.
			Assert.False(new TextualSearchesSection(host.ResourceManager, host.ResourceLists, host.LibraryIndex, host.KeyLinkManager, host.LibraryCatalog)
				.SupportsKey(WordGuideKey.Create("", new LanguageName("en"))));
		}
	}
}
