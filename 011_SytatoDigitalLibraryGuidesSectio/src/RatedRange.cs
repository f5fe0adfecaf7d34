namespace Sytato.DigitalLibrary.Guides.Sections
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Xml.Linq;
	using Sytato.DigitalLibrary.Utility;
	using Sytato.Utility;
	using Sytato.Utility.Threading;

	/// <summary>
	/// A saved link: the resource, the start and end of its range (or the position of a link without a range), and
	/// whether the user starred it. ResourceLinkCollection.SaveLinksToXml writes these; a section reloads them with
	/// CreateFromXml and turns them back into links with DoCreateResourceLinksWork.
	/// </summary>
	public sealed class RatedRange
	{
		internal const string LinkElementName = "link";
		internal const string ResourceAttributeName = "resource";
		internal const string StartAttributeName = "start";
		internal const string EndAttributeName = "end";
		internal const string RatingAttributeName = "rating";

		private RatedRange(string strResourceId, string strStart, string strEnd, bool bIsStarred)
		{
			ResourceId = strResourceId;
			Start = strStart;
			End = strEnd;
			IsStarred = bIsStarred;
		}

		public string ResourceId { get; }

		public string Start { get; }

		/// <summary>
		/// The saved end of the range, or null for a link without a range.
		/// </summary>
		public string End { get; }

		public bool IsStarred { get; }

		/// <summary>
		/// Reads the link elements under the links element.
		/// </summary>
		public static ReadOnlyCollection<RatedRange> CreateFromXml(XElement elemLinks)
		{
			return elemLinks.Elements(LinkElementName)
				.Select(elem => new RatedRange((string) elem.Attribute(ResourceAttributeName), (string) elem.Attribute(StartAttributeName),
					(string) elem.Attribute(EndAttributeName), ((bool?) elem.Attribute(RatingAttributeName)) ?? false))
				.ToList().AsReadOnly();
		}

		/// <summary>
		/// Turns saved links back into links: the resources are read on the thread pool and the links made on the
		/// sync context; the result is the work item's result. Links whose resource can't be opened are left out.
		/// </summary>
		public static IEnumerable<AsyncAction> DoCreateResourceLinksWork(ReadOnlyCollection<RatedRange> ranges, LibraryCatalog libraryCatalog, ResourceManager resourceManager)
		{
			yield return AsyncActions.SwitchToThreadPool;

			var listLoaded = new List<Tuple<RatedRange, string, ResourcePosition, ResourcePosition>>();
			foreach (RatedRange range in ranges)
			{
				yield return AsyncActions.AllowCancel;

				Resource resource = resourceManager.OpenResource(range.ResourceId);
				if (resource == null)
					continue;

				ResourceInfo? info = libraryCatalog.GetResourceInfo(range.ResourceId, ResourceFieldSet.Title);
				listLoaded.Add(Tuple.Create(range, info.HasValue ? info.Value.Title : range.ResourceId, resource.LoadPosition(range.Start),
					range.End == null ? null : resource.LoadPosition(range.End)));
			}

			// Links belong to the thread that shows them, so they are made on the sync context.
			yield return AsyncActions.SwitchToSyncContext;

			var listLinks = listLoaded.Select(item => item.Item4 != null
				? ResourceLink.Create(new ResourceMilestoneRange(item.Item3, item.Item4), item.Item2, item.Item1.IsStarred)
				: ResourceLink.Create(item.Item2, item.Item1.ResourceId, item.Item3, item.Item1.IsStarred)).ToList();

			yield return AsyncActions.Return(listLinks.AsReadOnly());
		}
	}
}
