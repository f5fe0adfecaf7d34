using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.DataTypes.Bible;
using Sytato.DigitalLibrary.GuideTransactions;
using Sytato.DigitalLibrary.Utility;
using Sytato.RichText;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	public sealed partial class CrossReferencesSection
	{
		/// <summary>
		/// The type of the resources whose footnotes are read.
		/// </summary>
		private const string c_strBibleResourceType = "text.monograph.bible";

		/// <summary>
		/// Finds the cross references of the passage in the footnotes of the Bibles that have it. The Bibles are the
		/// key-link destinations of the passage among the user's Bibles, or the links restored from a saved section. Each verse a footnote
		/// cites is counted once per citation; the section shows every cited verse (the most cited in bold) and the
		/// text of the most cited ones, and links to the Bibles it read.
		/// </summary>
		private static IEnumerable<AsyncAction> DoWork(CrossReferencesSection section)
		{
			using (section.StartWorking())
			{
				BibleReference reference = ((BibleReferenceGuideKey) section.Key).Reference;
				ResourceManager resourceManager = section.m_resourceManager;
				LibraryCatalog libraryCatalog = section.m_libraryCatalog;
				KeyLinkManager keyLinkManager = section.m_keyLinkManager;
				ResourceLists resourceLists = section.m_resourceLists;
				ReadOnlyCollection<RatedRange> savedRanges = section.m_savedRanges;

				ReadOnlyCollection<ResourceLink> collLinks;
				if (savedRanges != null)
				{
					AsyncWorkItem<ReadOnlyCollection<ResourceLink>> workItem;
					yield return AsyncActions.Execute(RatedRange.DoCreateResourceLinksWork(savedRanges, libraryCatalog, resourceManager), out workItem);
					workItem.Verify();
					collLinks = workItem.Result;
				}
				else
				{
					yield return AsyncActions.SwitchToThreadPool;

					var query = new KeyLinkQuery(reference)
					{
						ResourceLimit = resourceLists.GetFilterForResourceTypesAndTraits(ListUtility.CreateReadOnlyCollection(c_strBibleResourceType), ListUtility.CreateReadOnlyCollection<string>())
					};
					var listRanges = keyLinkManager.GetKeyLinkDestinations(AsyncWorkItem.Current, query)
						.Select(range => new { Range = range, Info = libraryCatalog.GetResourceInfo(range.Resource.ResourceId, ResourceFieldSet.Title) })
						.ToList();

					// Links belong to the thread that shows them.
					yield return AsyncActions.SwitchToSyncContext;
					collLinks = listRanges.Select(item => ResourceLink.Create(item.Range, item.Info.HasValue ? item.Info.Value.Title : item.Range.Resource.ResourceId))
						.ToList().AsReadOnly();
				}

				var listResourceIds = collLinks.Select(link => link.ResourceId).Distinct().ToList();

				yield return AsyncActions.SwitchToThreadPool;

				var dictReferenceCounts = new Dictionary<BibleReference, int>();
				foreach (string strResourceId in listResourceIds)
				{
					yield return AsyncActions.AllowCancel;

					Resource resource = resourceManager.OpenResource(strResourceId);
					foreach (BibleReference referenceCited in GetBibleFootnotes(resource, reference, AsyncWorkItem.Current))
						AddReference(dictReferenceCounts, referenceCited, reference);
				}

				List<KeyValuePair<BibleReference, int>> listSorted = Sort(dictReferenceCounts);
				var listVerses = new List<RichTextElement>(CreateAllReferenceLinks(listSorted));
				listVerses.AddRange(UpdateReferredVerses(listSorted.Select(pair => pair.Key), keyLinkManager, AsyncWorkItem.Current));

				yield return AsyncActions.SwitchToSyncContext;

				section.ResourceLinkCollection = new ResourceLinkCollection(collLinks);
				section.m_savedRanges = null;
				section.CrossReferencedVerses = listVerses.AsReadOnly();
				section.HasContent = listSorted.Count != 0;
			}
		}
	}
}
