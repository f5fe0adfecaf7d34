namespace Sytato.DigitalLibrary.Guides.Sections
{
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
		/// Turns saved links back into links, on the thread pool; the result is the work item's result. Links whose
		/// resource can't be opened are left out.
		/// </summary>
		public static IEnumerable<AsyncAction> DoCreateResourceLinksWork(ReadOnlyCollection<RatedRange> ranges, LibraryCatalog libraryCatalog, ResourceManager resourceManager)
		{
			yield return AsyncActions.SwitchToThreadPool;

			var listLinks = new List<ResourceLink>();
			foreach (RatedRange range in ranges)
			{
				yield return AsyncActions.AllowCancel;

				Resource resource = resourceManager.OpenResource(range.ResourceId);
				if (resource == null)
					continue;

				ResourceInfo? info = libraryCatalog.GetResourceInfo(range.ResourceId, ResourceFieldSet.Title);
				string strTitle = info.HasValue ? info.Value.Title : range.ResourceId;
				ResourcePosition positionStart = resource.LoadPosition(range.Start);
				if (range.End != null)
					listLinks.Add(ResourceLink.Create(new ResourceMilestoneRange(positionStart, resource.LoadPosition(range.End)), strTitle, range.IsStarred));
				else
					listLinks.Add(ResourceLink.Create(strTitle, range.ResourceId, positionStart, range.IsStarred));
			}

			yield return AsyncActions.Return(listLinks.AsReadOnly());
		}
	}
}
