/*
 * Tests three passage guide sections on a host filled with test data: parallel passages from a
 * harmony table, the user's own documents that cover the passage, and literary types grouped per
 * resource. Each test builds its data, runs the section for a John 1:1 key, and checks both what
 * it finds and what it leaves out.
 */
using System.Collections.Generic;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.Documents.Handout;
using Sytato.DigitalLibrary.Guides;
using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Resources.LiteraryTyping;
using Sytato.RichText;
using Xunit;

namespace Guides.Tests
{
	public class MorePassageTests
	{
		static readonly BibleReference s_john1_1 = GuideHost.Ref("John 1:1");

		/// <summary>
		/// Builds one table row as a row start, then for each reference a RichTextReference with
		/// the parsed reference, a run with the same text and an end element, and a final end
		/// element for the row; Row("A", "B") yields eight elements.
		/// </summary>
		static IEnumerable<RichTextElement> Row(params string[] references)
		{
			yield return new RichTextTableRow();
			foreach (string reference in references)
			{
				yield return new RichTextReference { Reference = GuideHost.Ref(reference) };
				yield return new RichTextRun { Text = reference };
				yield return new RichTextEndElement();
			}
			yield return new RichTextEndElement();
		}

		[Fact]
		public void ParallelPassagesShowTheRowsOfTheHarmonyThatHoldThePassage()
		{
			var host = new GuideHost();
			var harmony = host.Add(new Resource("HARM"), "Harmony", "text.monograph.harmony", "has-parallel-passages");
			var content = new List<RichTextElement> { new RichTextTable() };
			// Only this first row holds John 1:1, so it is the single narrow result expected
			// below, with its three references.
			content.AddRange(Row("Matthew 3:1", "Mark 1:1", "John 1:1"));
			content.AddRange(Row("Matthew 4:1", "Luke 4:1"));
			content.Add(new RichTextEndElement());
			// The article covers both John 1:1 and Matthew 4:1, so the John 1:1 key finds it; only
			// the row that holds John 1:1 is expected in the result.
			harmony.AddArticle("s1", "The Word and the Baptist", content, s_john1_1, GuideHost.Ref("Matthew 4:1"));
			// This second harmony has no articles, and the single result asserted below shows it
			// yields nothing.
			host.Add(new Resource("OTHER"), "Other", "text.monograph.harmony", "has-parallel-passages");

			var section = GuideHost.Run(new ParallelPassagesSection(host.ResourceManager, host.LibraryCatalog, host.KeyLinkManager), new BibleReferenceGuideKey(s_john1_1));

			Assert.Equal("Passages that tell of the same events.", section.Description);
			var result = section.Results.Single();
			Assert.Equal("HARM", result.ResourceId);
			var passage = result.ParallelPassageSectionResults.Single();
			Assert.Equal("The Word and the Baptist", passage.SectionTitle);
			Assert.Equal(3, passage.ParallelSectionNarrowResults.Single().Count);
			Assert.Equal(3, passage.ColumnHeaders.Count);
		}

		[Fact]
		public void MyContentFindsTheUsersDocumentsOnThePassageButNotThisGuides()
		{
			var host = new GuideHost();
			// All three handouts cover John 1:1, but the test expects "guide:this", which matches
			// the guide document "this", to be left out, while "guide:other" is still found.
			foreach (string id in new[] { "handout-1", "guide:this", "guide:other" })
				host.DocumentManager.AddDocument(new HandoutDocument(id, new HandoutData(id, id, null, null, System.DateTime.Today, new List<HandoutItem>().AsReadOnly(), HandoutPrintSettings.Default, new[] { s_john1_1 })));
			// This handout covers Romans 1:1, which does not intersect the key, so it must not be
			// found.
			host.DocumentManager.AddDocument(new HandoutDocument("handout-2", new HandoutData("h2", "h2", null, null, System.DateTime.Today, new List<HandoutItem>().AsReadOnly(), HandoutPrintSettings.Default, new[] { GuideHost.Ref("Romans 1:1") })));
			var section = new MyContentSection(host.DocumentManager);
			section.AddTo(new GuideDocument("this", new BibleReferenceGuideKey(s_john1_1), new Sytato.Utility.Threading.AsyncWorkGroup()));

			section.StartWork(section.Parent.WorkGroup);

			Assert.Equal(new[] { "handout-1", "guide:other" }, section.IntersectingDocumentIds);
			Assert.True(section.HasContent);
		}

		[Fact]
		public void LiteraryTypingGroupsTheTypesOfEachResource()
		{
			var host = new GuideHost();
			var typing = host.Add(new LiteraryTypingResource("LT"), "Literary Typing", "lbx.literary.typing");
			var genre = new DictionaryDataType("Genre");
			typing.Types.Add(new LiteraryType(s_john1_1, genre.CreateReference("LT", "prologue"), 2));
			typing.Types.Add(new LiteraryType(GuideHost.Ref("John 1"), genre.CreateReference("LT", "narrative"), 1));
			// John 1 contains John 1:1 but John 2:1 does not, so only the first two types are
			// expected in the single group.
			typing.Types.Add(new LiteraryType(GuideHost.Ref("John 2:1"), genre.CreateReference("LT", "miracle"), 2));

			var section = GuideHost.Run(new LiteraryTypingSection(host.ResourceManager, host.LibraryCatalog), new BibleReferenceGuideKey(s_john1_1));

			var group = section.LiteraryTypingGroups.Single();
			Assert.Equal(2, group.Entries.Count);
		}
	}
}
