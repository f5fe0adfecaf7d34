using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Sytato.Utility;
using Sytato.Utility.Windows;
using Sytato.DigitalLibrary;
using Sytato.DigitalLibrary.ViewModels;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	/// <summary>
	/// Use this section for any article section that should show resources like tags or media.
	/// </summary>
	/// <remarks>
	/// Do not change the name or namespaces of this class without also updating the objectivec bridge.
	/// </remarks>
	[ObjectiveCVisible]
	public abstract class ResourceWordsSection : GuideSection
	{
		/// <summary>
		/// The name of the <see cref="CloudGenericViewModelWithBitmap"/> property.
		/// </summary>
		public static readonly string CloudGenericViewModelWithBitmapProperty = ExpressionUtility.GetPropertyName<ResourceWordsSection, GenericViewModelWithBitmap>(x => x.CloudGenericViewModelWithBitmap);

		/// <summary>
		/// The name of the <see cref="TagGenericViewModelWithBitmap"/> property.
		/// </summary>
		public static readonly string TagGenericViewModelWithBitmapProperty = ExpressionUtility.GetPropertyName<ResourceWordsSection, GenericViewModelWithBitmap>(x => x.TagGenericViewModelWithBitmap);

		/// <summary>
		/// The name of the <see cref="SelectedViewMode"/> property.
		/// </summary>
		public static readonly string SelectedViewModeProperty = ExpressionUtility.GetPropertyName<ResourceWordsSection, ResourceWordsSectionViewMode>(x => x.SelectedViewMode);
		/// <summary>
		/// The name of the <see cref="SelectedResourceWord"/> property.
		/// </summary>
		public static readonly string SelectedResourceWordProperty = ExpressionUtility.GetPropertyName<ResourceWordsSection, ResourceLinkCollection>(x => x.SelectedResourceWord);
		/// <summary>
		/// The name of the <see cref="SelectedResourceWordTitle"/> property.
		/// </summary>
		public static readonly string SelectedResourceWordTitleProperty = ExpressionUtility.GetPropertyName<ResourceWordsSection, string>(x => x.SelectedResourceWordTitle);

		/// <summary>
		/// The name of the <see cref="Words"/> property.
		/// </summary>
		public static readonly string WordsProperty = ExpressionUtility.GetPropertyName<ResourceWordsSection, ReadOnlyCollection<WeightedWord>>(x => x.Words);
		/// <summary>
		/// The name of the <see cref="TreeViewWords"/> property.
		/// </summary>
		public static readonly string TreeViewWordsProperty = ExpressionUtility.GetPropertyName<ResourceWordsSection, ReadOnlyCollection<ResourceWordsSectionTreeViewWordItem>>(x => x.TreeViewWords);
		/// <summary>
		/// The name of the <see cref="CloudViewWords"/> property.
		/// </summary>
		public static readonly string CloudViewWordsProperty = ExpressionUtility.GetPropertyName<ResourceWordsSection, ReadOnlyCollection<WeightedWord>>(x => x.CloudViewWords);

		/// <summary>
		/// Cap on the number of words a section shows, exposed to subclasses through MaxWords.
		/// </summary>
		const int c_maxWords = 200;
		const int c_maxInitialTreeViewWordCount = 20;
		const ResourceWordsSectionViewMode c_defaultViewMode = ResourceWordsSectionViewMode.Tags;
		static readonly ReadOnlyCollection<ResourceWordsSectionViewMode> s_viewModes = new List<ResourceWordsSectionViewMode>() { ResourceWordsSectionViewMode.Tags, ResourceWordsSectionViewMode.Cloud, ResourceWordsSectionViewMode.List }.AsReadOnly();
		ReadOnlyCollection<WeightedWord> m_words;
		ReadOnlyCollection<WeightedWord> m_cloudViewWords;
		ReadOnlyCollection<ResourceWordsSectionTreeViewWordItem> m_treeViewWords;
		Sytato.Utility.ReadOnlyDictionary<string, ResourceLinkCollection> m_resourceWords;

		GenericViewModelWithBitmap m_cloudGenericViewModelWithBitmap;
		/// <summary>
		/// Gets or sets the <see cref="GenericViewModelWithBitmap"/> for the cloud view mode.
		/// </summary>
		public GenericViewModelWithBitmap CloudGenericViewModelWithBitmap
		{
			get { return m_cloudGenericViewModelWithBitmap; }
			set { SetPropertyField(CloudGenericViewModelWithBitmapProperty, value, ref m_cloudGenericViewModelWithBitmap); }
		}

		GenericViewModelWithBitmap m_tagGenericViewModelWithBitmap;
		/// <summary>
		/// Gets or sets the <see cref="GenericViewModelWithBitmap"/> for the tag view mode.
		/// </summary>
		public GenericViewModelWithBitmap TagGenericViewModelWithBitmap
		{
			get { return m_tagGenericViewModelWithBitmap; }
			set { SetPropertyField(TagGenericViewModelWithBitmapProperty, value, ref m_tagGenericViewModelWithBitmap); }
		}

		ResourceLinkCollection m_selectedResourceWord;
		/// <summary>
		/// Gets the <see cref="ResourceLinkCollection"/> of the selected word.
		/// This is the <see cref="WeightedWord"/> the user has selected.
		/// </summary>
		public ResourceLinkCollection SelectedResourceWord
		{
			get
			{
				VerifyAccess();
				return m_selectedResourceWord;
			}
			protected set { SetPropertyField(SelectedResourceWordProperty, value, ref m_selectedResourceWord); }
		}

		ResourceWordsSectionViewMode m_viewMode;
		/// <summary>
		/// Gets or sets the current view mode used to display resources.
		/// </summary>
		public ResourceWordsSectionViewMode SelectedViewMode
		{
			get
			{
				VerifyAccess();
				return m_viewMode;
			}
			set
			{
				if (SetPropertyField(SelectedViewModeProperty, value, ref m_viewMode))
				{
					// update preferences as needed
					ResourceWordSectionPreferences prefs = Preferences;
					// Preferences are written only when the stored mode differs, so reloading a
					// saved mode does not write it back.
					if (EnumUtility.TryParse<ResourceWordsSectionViewMode>(prefs.ViewMode.GetValue()) != m_viewMode)
						prefs.ViewMode.SetValue(m_viewMode.ToString());
					// update visible tree view words
					UpdateTreeViewWords();
				}
			}
		}

		string m_selectedResourceWordTitle;
		/// <summary>
		/// Gets the title of the selected word.
		/// </summary>
		public string SelectedResourceWordTitle
		{
			get
			{
				VerifyAccess();
				return m_selectedResourceWordTitle;
			}
			protected set { SetPropertyField(SelectedResourceWordTitleProperty, value, ref m_selectedResourceWordTitle); }
		}

		/// <summary>
		/// Gets the word item being viewed currently in the section.
		/// These words are logical groups of similar resources.
		/// </summary>
		public ReadOnlyCollection<WeightedWord> Words
		{
			get
			{
				VerifyAccess();
				return m_words;
			}
			protected set { SetPropertyField(WordsProperty, value, ref m_words); }
		}

		/// <summary>
		/// Gets the word items to show in the tree view mode.
		/// </summary>
		public ReadOnlyCollection<ResourceWordsSectionTreeViewWordItem> TreeViewWords
		{
			get
			{
				VerifyAccess();
				return m_treeViewWords;
			}
			protected set { SetPropertyField(TreeViewWordsProperty, value, ref m_treeViewWords); }
		}

		/// <summary>
		/// Gets the word items to show in the cloud view mode.
		/// </summary>
		public ReadOnlyCollection<WeightedWord> CloudViewWords
		{
			get
			{
				VerifyAccess();
				return m_cloudViewWords;
			}
			set { SetPropertyField(CloudViewWordsProperty, value, ref m_cloudViewWords); }
		}

		/// <summary>
		/// Gets the available <see cref="ResourceWordsSectionViewMode"/> of the current section.
		/// </summary>
		public ReadOnlyCollection<ResourceWordsSectionViewMode> ViewModes
		{
			get { return s_viewModes; }
		}

		/// <summary>
		/// Gets a <see cref="Behavior"/> that fires when a word is selected in the current section.
		/// The global <see cref="Behavior"/> properties should not be used here.
		/// </summary>
		public IBehavior WordSelectedBehavior
		{
			// A new Behavior is returned on every get; the lookup throws if ResourceWords was
			// cleared or lacks the selected word.
			get { return new Behavior<WeightedWord>(word => { SelectedResourceWordTitle = word.Content; SelectedResourceWord = m_resourceWords[word.Content]; }); }
		}

		/// <summary>
		/// Loads the remaining <see cref="ResourceWordsSectionTreeViewWordItem"/> items not initially loaded.
		/// </summary>
		public void LoadRemainingItems()
		{
			foreach (ResourceWordsSectionTreeViewWordItem item in TreeViewWords)
				item.IsVisible = true;
			// After every item is shown there is nothing more to load, so continuing is turned
			// off.
			CanContinue = false;
		}

		/// <summary>
		/// Gets the default view mode used in the section.
		/// </summary>
		protected static ResourceWordsSectionViewMode DefaultViewMode
		{
			get { return c_defaultViewMode; }
		}

		/// <summary>
		/// Gets the maximum number of words in the section
		/// </summary>
		protected static int MaxWords
		{
			get { return c_maxWords; }
		}

		/// <summary>
		/// Gets the <see cref="ResourceWordSectionPreferences"/> for the section.
		/// </summary>
		protected abstract ResourceWordSectionPreferences Preferences
		{
			get;
		}

		/// <summary>
		/// Gets the Resource words dictionary (name to resource id)
		/// Only valid after <see cref="GuideSection.Load"/> has been called
		/// </summary>
		protected Sytato.Utility.ReadOnlyDictionary<string, ResourceLinkCollection> ResourceWords
		{
			get { return m_resourceWords; }
			set { m_resourceWords = value; }
		}

		#region GuideSection

		/// <summary>
		/// Clears resources that are not needed when the section is not on screen.
		/// </summary>
		protected override void Clear()
		{
			// TreeViewWords and CloudViewWords are not reset here, so a built list stays and the
			// next UpdateTreeViewWords call returns early.
			m_resourceWords = null;
			Words = null;
			SelectedResourceWordTitle = null;
			SelectedResourceWord = null;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Updates the <see cref="TreeViewWords"/> if <see cref="SelectedViewMode"/> is set to <see cref="ResourceWordsSectionViewMode.List"/>
		/// and the TreeViewWords collection hasn't been set yet.
		/// </summary>
		protected void UpdateTreeViewWords()
		{
			// The list is built once, lazily, on the first switch to List mode with words loaded;
			// after that it is kept until m_treeViewWords is reset.
			if (m_viewMode != ResourceWordsSectionViewMode.List || m_words == null || m_treeViewWords != null)
				return;

			// Each word must have a key in ResourceWords; a word whose Content is missing throws
			// KeyNotFoundException.
			m_treeViewWords = (from word in m_words
							   select new ResourceWordsSectionTreeViewWordItem(word, m_resourceWords[word.Content])).ToList().AsReadOnly();
			// More than twenty words means only the heaviest twenty start visible; for example 35
			// words show 20 first and LoadRemainingItems reveals the other 15.
			CanContinue = m_words.Count > c_maxInitialTreeViewWordCount;

			// Sorting by descending weight picks which items start visible; the display order is
			// set separately below.
			ReadOnlyCollection<ResourceWordsSectionTreeViewWordItem> visibleItems = (from word in m_treeViewWords
																					 orderby word.ResourceWord.Weight descending
																					 select word).ToList().AsReadOnly();
			if (CanContinue)
			{
				// Safe to index up to twenty because CanContinue guarantees more than twenty items
				// here.
				for (int i = 0; i < c_maxInitialTreeViewWordCount; i++)
					visibleItems[i].IsVisible = true;
			}
			else
			{
				foreach (ResourceWordsSectionTreeViewWordItem word in visibleItems)
					word.IsVisible = true;
			}
			// The list is shown alphabetically by word, so visible and hidden items mix in the
			// list rather than sitting weight-first.
			TreeViewWords = (from word in visibleItems
							 orderby word.ResourceWord.Content
							 select word).ToList().AsReadOnly();
		}

		#endregion
	}
}
