using System.Linq;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Utility;
using Xunit;

namespace Guides.Tests
{
	public class PassageGuideMediaTests
	{
		static readonly BibleReference s_john1_1 = GuideHost.Ref("John 1:1");

		/// <summary>
		/// Adds a resource whose articles each carry one headword milestone.
		/// </summary>
		static Resource AddHeadwords(GuideHost host, string id, string type, params (string Headword, string Reference)[] articles)
		{
			var resource = host.Add(new Resource(id), id, type);
			var index = new ResourceMilestoneIndex(ResourceMilestoneKind.Headword);
			resource.MilestoneIndexes.Add(index);
			foreach (var article in articles)
				index.Milestones.Add(new ResourceMilestone(resource.AddArticle(article.Headword, article.Headword, GuideHost.Text(article.Headword + " text"), GuideHost.Ref(article.Reference)).TextRange, new[] { article.Headword }));
			return resource;
		}

		[Fact]
		public void TopicsGatherTheHeadwordsOfTopicalArticlesOnThePassage()
		{
			var host = new GuideHost();
			AddHeadwords(host, "LLS:23.0.3", "text.monograph.topical", ("Grace", "Romans 1:7"), ("Word, The", "John 1:1"));
			AddHeadwords(host, "LLS:23.0.4", "text.monograph.topical", ("Light", "John 1:1-5"));
			AddHeadwords(host, "LLS:23.0.2", "text.monograph.topical", ("The Word", "John 1"));
			AddHeadwords(host, "OTHER", "text.monograph.topical", ("Beginning", "John 1:1"));

			var section = GuideHost.Run(new TopicsSection(host.ResourceManager, host.KeyLinkManager, host.LibraryCatalog, host.LibraryIndex, host.PersonalBookIndex, host.ResourceLists, host.UserPreferencesManager.UserPreferences), new BibleReferenceGuideKey(s_john1_1));

			Assert.True(section.HasContent);
			Assert.Equal(new[] { "Light", "Word, The" }, section.Words.Select(w => w.Content));
			Assert.Equal("Word, The", section.SelectedResourceWordTitle);
			Assert.Equal(new[] { "LLS:23.0.2", "LLS:23.0.3" }, section.SelectedResourceWord.Items.Select(l => l.ResourceId).OrderBy(id => id));
		}
	}
}
