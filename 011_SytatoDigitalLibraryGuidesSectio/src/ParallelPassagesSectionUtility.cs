using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Reads one parallel-passages resource for a passage.
	/// </summary>
	public static class ParallelPassagesSectionUtility
	{
		/// <summary>
		/// Finds the articles of the resource that hold the passage and reads each article's table: a row is one set of
		/// parallel passages (the Bible references in it), and the columns are the books the rows name. Rows that
		/// don't touch the passage are left out. The result, made on the sync context, is the work item's result:
		/// null if the resource can't be opened.
		/// </summary>
		public static IEnumerable<AsyncAction> DoResourceWork(ResourceInfo info, ResourceManager resourceManager, BibleReference bibleReference)
		{
			Resource resource = resourceManager.OpenResource(info.ResourceId);
			if (resource == null)
			{
				yield return AsyncActions.Return<ParallelPassageResourceResult>(null);
				yield break;
			}

			var listSections = new List<SectionData>();
			foreach (ResourceTextRange range in resource.CreateTextRangesFromReference(bibleReference))
			{
				yield return AsyncActions.AllowCancel;

				ResourcePosition position = range.Start;
				ResourceDisplayArticle article = position.DisplayArticle;
				if (listSections.Any(s => s.Title == article.Title))
					continue;

				var listRows = new List<List<BibleReference>>();
				List<BibleReference> listRow = null;
				foreach (RichTextElement element in article.TextRange.GetRichTextContent(AsyncWorkItem.Current))
				{
					if (element is RichTextTableRow || listRow == null)
					{
						listRow = new List<BibleReference>();
						listRows.Add(listRow);
					}
					if (element is RichTextReference richTextReference && richTextReference.Reference is BibleReference reference)
						listRow.Add(reference);
				}

				var collRows = listRows.Where(row => row.Any(r => r.Intersects(bibleReference))).Select(row => row.AsReadOnly()).ToList();
				if (collRows.Count != 0)
					listSections.Add(new SectionData { Title = article.Title, Position = article.Position, Rows = collRows });
			}

			// The results are thread-affine, so they are made on the sync context.
			yield return AsyncActions.SwitchToSyncContext;

			var listResults = new List<ParallelPassageSectionResult>();
			foreach (SectionData section in listSections)
			{
				var collSets = section.Rows.Select(row => row.Select(r => new ParallelPassageResult(new DataTypeReference[] { r })).ToList().AsReadOnly()).ToList().AsReadOnly();
				var collColumns = section.Rows.SelectMany(row => row).Select(r => (DataTypeReference) r.FirstBook).Distinct().ToList().AsReadOnly();
				var result = new ParallelPassageSectionResult(section.Title, section.Position, collSets);
				result.NormalizeParallelSectionResults(collColumns);
				listResults.Add(result);
			}

			yield return AsyncActions.Return(new ParallelPassageResourceResult(info.ResourceId, info.Title, listResults.AsReadOnly()));
		}

		private sealed class SectionData
		{
			public string Title;
			public ResourcePosition Position;
			public List<ReadOnlyCollection<BibleReference>> Rows;
		}
	}
}
