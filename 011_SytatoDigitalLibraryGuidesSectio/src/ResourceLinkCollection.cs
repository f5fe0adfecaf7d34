namespace Sytato.DigitalLibrary.Guides.Sections
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Linq;
	using System.Xml;
	using Sytato.Utility;
	using Sytato.Utility.Windows;

	/// <summary>
	/// The links a section shows, in the order they were found. The view binds to Items; removing links marks the
	/// collection as needing to be saved.
	/// </summary>
	[ObjectiveCVisible]
	public sealed class ResourceLinkCollection : NotifyPropertyChangedBase
	{
		public static readonly string NeedsSavingProperty =
			ExpressionUtility.GetPropertyName<ResourceLinkCollection, bool>(x => x.NeedsSaving);

		private readonly ObservableCollection<ResourceLink> m_items;
		private readonly Action<UndoableOperation> m_fnExecute;
		private bool m_bNeedsSaving;

		public ResourceLinkCollection()
			: this(null, null)
		{
		}

		public ResourceLinkCollection(IEnumerable<ResourceLink> seqLinks)
			: this(null, seqLinks)
		{
		}

		public ResourceLinkCollection(Action<UndoableOperation> fnExecute)
			: this(fnExecute, null)
		{
		}

		/// <summary>
		/// Creates the collection with the links; fnExecute is the owner's handler of undoable operations, or null.
		/// </summary>
		public ResourceLinkCollection(Action<UndoableOperation> fnExecute, IEnumerable<ResourceLink> seqLinks)
		{
			m_fnExecute = fnExecute;
			m_items = new ObservableCollection<ResourceLink>(seqLinks ?? Enumerable.Empty<ResourceLink>());
		}

		/// <summary>
		/// The links.
		/// </summary>
		public ObservableCollection<ResourceLink> Items
		{
			get { return m_items; }
		}

		/// <summary>
		/// True once links have been removed since the collection was made.
		/// </summary>
		public bool NeedsSaving
		{
			get { return m_bNeedsSaving; }
			private set { SetPropertyField(NeedsSavingProperty, value, ref m_bNeedsSaving); }
		}

		/// <summary>
		/// Removes the given link, or the selected links if none is given.
		/// </summary>
		public IBehavior RemoveSelectedResultsBehavior
		{
			get { return new Behavior<ResourceLink>(RemoveLinks); }
		}

		public void Add(ResourceLink link)
		{
			m_items.Add(link);
		}

		public void AddRange(IEnumerable<ResourceLink> seqLinks)
		{
			foreach (ResourceLink link in seqLinks)
				m_items.Add(link);
		}

		/// <summary>
		/// Writes one link element per link, in the form that RatedRange.CreateFromXml reads: the resource, the start
		/// and end of the range (the position for a link without a range) and whether the link is starred.
		/// </summary>
		public void SaveLinksToXml(XmlWriter writer)
		{
			foreach (ResourceLink link in m_items)
			{
				writer.WriteStartElement(RatedRange.LinkElementName);
				writer.WriteAttributeString(RatedRange.ResourceAttributeName, link.ResourceId);
				writer.WriteAttributeString(RatedRange.StartAttributeName, link.Range != null ? link.Range.First.SaveToString() : link.ResourcePosition.SaveToString());
				if (link.Range != null)
					writer.WriteAttributeString(RatedRange.EndAttributeName, link.Range.Last.SaveToString());
				writer.WriteAttributeString(RatedRange.RatingAttributeName, link.IsStarred.ToString(CultureInfo.InvariantCulture));
				writer.WriteEndElement();
			}
		}

		private void RemoveLinks(ResourceLink link)
		{
			List<ResourceLink> listRemove = link != null ? new List<ResourceLink> { link } : m_items.Where(x => x.IsSelected).ToList();
			foreach (ResourceLink linkRemove in listRemove)
				m_items.Remove(linkRemove);
			if (listRemove.Count != 0)
				NeedsSaving = true;
		}
	}
}
