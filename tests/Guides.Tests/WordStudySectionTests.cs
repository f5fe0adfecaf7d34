using System.Linq;
using System.Windows;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.RichText;
using Sytato.DigitalLibrary.Utility;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.Globalization;
using Sytato.RichText;
using Xunit;

namespace Guides.Tests
{
	public class WordStudySectionTests
	{
		static string Plain(System.Collections.Generic.IEnumerable<RichTextElement> text)
		{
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
				var article = dictionary.AddArticle("grace", "Grace", new RichTextElement[] { new RichTextParagraph(), new RichTextRun { Text = "Grace is favour (" + id + ")." }, new RichTextEndElement() });
				host.KeyLinkManager.AddKeyLink("grace", Culture.Current.LanguageName, new ResourceMilestoneRange(article.Position, article.TextRange.End));
			}
			host.KeyLinkManager.PreferredResourceIds.AddRange(new[] { "D2", "D3" });
			host.ResourceCollectionManager.AddResourceCollection(new ResourceCollectionInfo("mine", "Mine", new[] { host.LibraryCatalog.GetResourceInfo("D1", ResourceFieldSet.None).Value.RecordId }));

			var section = GuideHost.Run(new DefinitionSection(host.ResourceCollectionManager, host.LibraryCatalog, host.KeyLinkManager), WordGuideKey.Create("grace", Culture.Current.LanguageName));

			Assert.Equal("Dictionary D2", section.ResourceTitle);
			Assert.Equal("Grace is favour (D2).", Plain(section.RichTextContent));
			Assert.True(section.ArticleFits);
			Assert.Equal(new[] { "D3", "D1" }, section.ResourceLinkCollection.Items.Select(l => l.ResourceId));
			Assert.Equal(new[] { "D2", "D3", "D1" }, section.ExportToRichText(new Size(600, 800)).OfType<RichTextResourceLink>().Select(l => l.ResourceId));
			Assert.False(section.SupportsKey(WordGuideKey.Create("...", Culture.Current.LanguageName)));

			section.SettingsOpen = true;
			section.CollectionSelector.RefreshResourceListProviders();
			section.CollectionSelector.SelectedItem = section.CollectionSelector.ResourceListProviders.Single(p => p.Title == "Mine");
			section.SettingsOpen = false;
			Assert.Equal("Dictionary D1", section.ResourceTitle);

			var copy = GuideHost.Run(new DefinitionSection(host.ResourceCollectionManager, host.LibraryCatalog, host.KeyLinkManager), section.Key, GuideHost.Save(section, GuideSectionXmlOptions.None));
			Assert.Equal("Mine", copy.SelectedCollectionTitle);
			Assert.Equal("Dictionary D1", copy.ResourceTitle);
			Assert.Empty(copy.ResourceLinkCollection.Items);
		}
	}
}
