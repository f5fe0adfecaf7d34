/*
 * Holds one word of a resource's word list for a tree view. It keeps the weighted word, a
 * read-only snapshot of that word's article links, and two flags the view can change. Both flags
 * are written through SetPropertyField, using the property names held in the static fields.
 */
using System.Collections.Generic;
using System.Linq;
using Sytato.DigitalLibrary;
using System.Collections.ObjectModel;
using Sytato.Utility;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	[ObjectiveCVisible]
	public sealed class ResourceWordsSectionTreeViewWordItem : NotifyPropertyChangedBase
	{
		public static readonly string IsVisibleProperty = ExpressionUtility.GetPropertyName<ResourceWordsSectionTreeViewWordItem, bool>(x => x.IsVisible);
		public static readonly string IsExpandedProperty = ExpressionUtility.GetPropertyName<ResourceWordsSectionTreeViewWordItem, bool>(x => x.IsExpanded);

		private readonly WeightedWord m_resourceWord;
		private readonly ReadOnlyCollection<ResourceLink> m_collArticles;

		private bool m_bIsVisible;
		private bool m_bIsExpanded;

		public ResourceWordsSectionTreeViewWordItem(WeightedWord resourceWord, ResourceLinkCollection articles)
		{
			m_resourceWord = resourceWord;
			// ToList copies the links into a new list, so later changes to the passed collection
			// do not show up in Articles.
			m_collArticles = articles.Items.ToList().AsReadOnly();
			m_bIsExpanded = false;
		}

		public WeightedWord ResourceWord
		{
			get { return m_resourceWord; }
		}

		public ReadOnlyCollection<ResourceLink> Articles
		{
			get { return m_collArticles; }
		}

		public bool IsVisible
		{
			get { return m_bIsVisible; }
			set { SetPropertyField(IsVisibleProperty, value, ref m_bIsVisible); }
		}

		public bool IsExpanded
		{
			get { return m_bIsExpanded; }
			set { SetPropertyField(IsExpandedProperty, value, ref m_bIsExpanded); }
		}
	}
}
