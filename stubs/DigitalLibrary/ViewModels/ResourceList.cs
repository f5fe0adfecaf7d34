// Stand-in for the desktop program that hosts the guide sections (Sytato.DigitalLibrary.ViewModels.ResourceList): the
// lists of resources a user picks from (all, a collection, one resource, the top Bibles) and the view models that
// offer them. Plain: a list's resources come from what the test or example put in the catalog, collections and key
// links.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Sytato.DigitalLibrary.Utility;
using Sytato.Utility;
using Sytato.Utility.Threading;
using Sytato.Utility.Windows.Threading;

namespace Sytato.DigitalLibrary.ViewModels.ResourceList
{
	/// <summary>
	/// A list of resources to pick from.
	/// </summary>
	public abstract class ResourceListProvider
	{
		protected ResourceListProvider(string title)
		{
			Title = title;
		}

		public string Title { get; }

		public virtual string AbbreviatedTitle => Title;

		/// <summary>
		/// The ids of the resources, in order; none for a list that doesn't limit the resources.
		/// </summary>
		public virtual IEnumerable<string> GetSortedResourceIds(IWorkState workState)
		{
			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// The list as a string that ResourceListProviderManager.Load reads.
		/// </summary>
		public abstract string Save();
	}

	/// <summary>
	/// Every resource.
	/// </summary>
	public sealed class ResourceListAllProvider : ResourceListCollectionProvider
	{
		public ResourceListAllProvider(string title)
			: base(ResourceCollectionInfo.AllResources, null, title)
		{
		}

		public override IEnumerable<string> GetSortedResourceIds(IWorkState workState)
		{
			return Enumerable.Empty<string>();
		}

		public override string Save() => "all:" + Title;
	}

	/// <summary>
	/// The default resource, whichever the section takes.
	/// </summary>
	public sealed class ResourceListDefaultProvider : ResourceListProvider
	{
		public ResourceListDefaultProvider(string title)
			: base(title)
		{
		}

		public override string Save() => "default:" + Title;
	}

	/// <summary>
	/// A line between lists.
	/// </summary>
	public sealed class ResourceListSeparatorProvider : ResourceListProvider
	{
		public ResourceListSeparatorProvider(string title)
			: base(title)
		{
		}

		public override string Save() => "separator:" + Title;
	}

	/// <summary>
	/// The resources of a collection.
	/// </summary>
	public class ResourceListCollectionProvider : ResourceListProvider
	{
		public ResourceListCollectionProvider(ResourceCollectionInfo collection, LibraryCatalog libraryCatalog)
			: this(collection, libraryCatalog, collection.Title)
		{
		}

		protected ResourceListCollectionProvider(ResourceCollectionInfo collection, LibraryCatalog libraryCatalog, string title)
			: base(title)
		{
			m_collection = collection;
			m_libraryCatalog = libraryCatalog;
		}

		public string CollectionName => m_collection.Name;

		public override IEnumerable<string> GetSortedResourceIds(IWorkState workState)
		{
			return m_libraryCatalog.GetResourceInfos(m_collection.GetRecordIds(workState), ResourceFieldSet.ResourceId).Select(info => info.ResourceId).ToList();
		}

		public override string Save() => "collection:" + CollectionName;

		readonly ResourceCollectionInfo m_collection;
		readonly LibraryCatalog m_libraryCatalog;
	}

	/// <summary>
	/// One resource.
	/// </summary>
	public sealed class ResourceListSingleProvider : ResourceListProvider
	{
		/// <summary>
		/// The fields of ResourceInfo the list needs.
		/// </summary>
		public static ResourceFieldSet RequiredFields { get; } = new ResourceFieldSet(ResourceField.ResourceId, ResourceField.Title, ResourceField.AbbreviatedTitle);

		public ResourceListSingleProvider(ResourceInfo info)
			: base(info.Title)
		{
			ResourceId = info.ResourceId;
			m_abbreviatedTitle = info.AbbreviatedTitle;
		}

		public string ResourceId { get; }

		public override string AbbreviatedTitle => string.IsNullOrEmpty(m_abbreviatedTitle) ? Title : m_abbreviatedTitle;

		public override IEnumerable<string> GetSortedResourceIds(IWorkState workState)
		{
			yield return ResourceId;
		}

		public override string Save() => "single:" + ResourceId;

		readonly string m_abbreviatedTitle;
	}

	/// <summary>
	/// The user's Bibles, those the user put first at the top.
	/// </summary>
	public sealed class ResourceListTopProvider : ResourceListProvider
	{
		ResourceListTopProvider(string title, KeyLinkManager keyLinkManager, ResourceLists resourceLists)
			: base(title)
		{
			m_keyLinkManager = keyLinkManager;
			m_resourceLists = resourceLists;
		}

		public static ResourceListProvider CreateTopBiblesProvider(string title, KeyLinkManager keyLinkManager, ResourceLists resourceLists)
		{
			return new ResourceListTopProvider(title, keyLinkManager, resourceLists);
		}

		public override IEnumerable<string> GetSortedResourceIds(IWorkState workState)
		{
			var listBibleIds = m_resourceLists.Catalog.GetResourcesByResourceType("text.monograph.bible", ResourceFieldSet.ResourceId).Select(info => info.ResourceId).ToList();
			return m_keyLinkManager.PreferredResourceIds.Where(listBibleIds.Contains).Concat(listBibleIds.Except(m_keyLinkManager.PreferredResourceIds)).ToList();
		}

		public override string Save() => "top:" + Title;

		readonly KeyLinkManager m_keyLinkManager;
		readonly ResourceLists m_resourceLists;
	}

	/// <summary>
	/// What loading a saved list needs.
	/// </summary>
	public sealed class ResourceListServices
	{
		public ResourceListServices(LibraryCatalog libraryCatalog, KeyLinkManager keyLinkManager, ResourceLists resourceLists, ResourceCollectionManager resourceCollectionManager)
		{
			LibraryCatalog = libraryCatalog;
			KeyLinkManager = keyLinkManager;
			ResourceLists = resourceLists;
			ResourceCollectionManager = resourceCollectionManager;
		}

		public LibraryCatalog LibraryCatalog { get; }

		public KeyLinkManager KeyLinkManager { get; }

		public ResourceLists ResourceLists { get; }

		public ResourceCollectionManager ResourceCollectionManager { get; }
	}

	/// <summary>
	/// Loads saved lists.
	/// </summary>
	public sealed class ResourceListProviderManager
	{
		/// <summary>
		/// The list that ResourceListProvider.Save wrote, or null if it names nothing known.
		/// </summary>
		public ResourceListProvider Load(ResourceListServices services, string saved)
		{
			int colon = saved == null ? -1 : saved.IndexOf(':');
			if (colon < 0)
				return null;
			string value = saved.Substring(colon + 1);
			switch (saved.Substring(0, colon))
			{
			case "all":
				return new ResourceListAllProvider(value);
			case "default":
				return new ResourceListDefaultProvider(value);
			case "separator":
				return new ResourceListSeparatorProvider(value);
			case "top":
				return ResourceListTopProvider.CreateTopBiblesProvider(value, services.KeyLinkManager, services.ResourceLists);
			case "single":
				ResourceInfo? info = services.LibraryCatalog.GetResourceInfo(value, ResourceListSingleProvider.RequiredFields);
				return info.HasValue ? new ResourceListSingleProvider(info.Value) : null;
			case "collection":
				ResourceCollectionInfo collection = services.ResourceCollectionManager.GetResourceCollection(value, false);
				return collection == null ? null : new ResourceListCollectionProvider(collection, services.LibraryCatalog);
			default:
				return null;
			}
		}
	}

	/// <summary>
	/// Helpers for lists of lists.
	/// </summary>
	public static class ResourceListProviderUtility
	{
		/// <summary>
		/// The line under the top Bibles.
		/// </summary>
		public static ResourceListProvider TopBiblesSeparator { get; } = new ResourceListSeparatorProvider(" ");

		/// <summary>
		/// Adds a list for each collection.
		/// </summary>
		public static void AppendCollections(List<ResourceListProvider> providers, IEnumerable<ResourceCollectionInfo> collections, LibraryCatalog libraryCatalog)
		{
			providers.AddRange(collections.Select(c => new ResourceListCollectionProvider(c, libraryCatalog)));
		}
	}

	/// <summary>
	/// Offers lists of resources and hands on the one the user picks.
	/// </summary>
	public abstract class ResourceListProviderSelectorViewModel : NotifyPropertyChangedThreadAffinedBase
	{
		public static readonly string ResourceListProvidersProperty = "ResourceListProviders";
		public static readonly string SelectedItemProperty = "SelectedItem";

		/// <summary>
		/// The lists offered.
		/// </summary>
		public ReadOnlyCollection<ResourceListProvider> ResourceListProviders
		{
			get { return m_providers; }
			private set { SetPropertyField(ResourceListProvidersProperty, value, ref m_providers); }
		}

		/// <summary>
		/// The list picked.
		/// </summary>
		public ResourceListProvider SelectedItem
		{
			get { return m_selectedItem; }
			set
			{
				if (SetPropertyField(SelectedItemProperty, value, ref m_selectedItem) && value != null)
					Select(value);
			}
		}

		/// <summary>
		/// Builds the lists again (the work runs on the calling thread's dispatcher) and selects the one that best
		/// matches the owner's current choice.
		/// </summary>
		public void RefreshResourceListProviders()
		{
			DispatcherAsyncWorker.Start(new AsyncWorkGroup(), RefreshWork());
		}

		protected abstract IEnumerable<AsyncAction> GenerateResourceListProvidersCore(ResourceListProviderSelectorViewModel model);

		protected virtual void Select(ResourceListProvider provider)
		{
		}

		protected virtual ResourceListProvider GetInitialSelection()
		{
			return null;
		}

		IEnumerable<AsyncAction> RefreshWork()
		{
			AsyncWorkItem<ReadOnlyCollection<ResourceListProvider>> workItem;
			yield return AsyncActions.Execute(GenerateResourceListProvidersCore(this), out workItem);
			workItem.Verify();
			yield return AsyncActions.SwitchToSyncContext;
			ResourceListProviders = workItem.Result;
			m_selectedItem = GetInitialSelection();
			RaisePropertyChanged(SelectedItemProperty);
		}

		ReadOnlyCollection<ResourceListProvider> m_providers;
		ResourceListProvider m_selectedItem;
	}

	/// <summary>
	/// A selector that offers some lists before the generated ones and keeps the owner's choice.
	/// </summary>
	public abstract class FilteredResourceListProviderSelectorViewModel : ResourceListProviderSelectorViewModel
	{
		public static readonly string InitialSelectedItemProperty = "InitialSelectedItem";

		/// <summary>
		/// The owner's current choice.
		/// </summary>
		public virtual ResourceListProvider InitialSelectedItem => null;

		/// <summary>
		/// The offered list that stands for the given one.
		/// </summary>
		public virtual ResourceListProvider GetBestMatching(ResourceListProvider provider)
		{
			return ResourceListProviders?.FirstOrDefault(p => p.Save() == provider?.Save()) ?? provider;
		}

		/// <summary>
		/// True if the list can be picked (a separator can't).
		/// </summary>
		public bool CanSelect(ResourceListProvider provider)
		{
			return provider != null && !(provider is ResourceListSeparatorProvider);
		}

		protected virtual List<ResourceListProvider> GetPredefinedResourceListProvidersCore()
		{
			return new List<ResourceListProvider>();
		}

		protected override ResourceListProvider GetInitialSelection()
		{
			ResourceListProvider initial = InitialSelectedItem;
			return initial == null ? null : GetBestMatching(initial);
		}
	}

	/// <summary>
	/// A selector of single resources among ids the owner gives.
	/// </summary>
	public sealed class ResourceIdResourceListProviderSelectorViewModel : FilteredResourceListProviderSelectorViewModel
	{
		public ResourceIdResourceListProviderSelectorViewModel(LibraryCatalog libraryCatalog, Func<ResourceListProvider> fnGetSelected, Action<ResourceListProvider> fnSetSelected, Func<IEnumerable<string>> fnGetResourceIds)
		{
			m_libraryCatalog = libraryCatalog;
			m_fnGetSelected = fnGetSelected;
			m_fnSetSelected = fnSetSelected;
			m_fnGetResourceIds = fnGetResourceIds;
		}

		public override ResourceListProvider InitialSelectedItem => m_fnGetSelected();

		protected override IEnumerable<AsyncAction> GenerateResourceListProvidersCore(ResourceListProviderSelectorViewModel model)
		{
			var ids = m_fnGetResourceIds().ToList();
			yield return AsyncActions.Return(m_libraryCatalog.GetResourceInfos(ids, ResourceListSingleProvider.RequiredFields)
				.Select(info => (ResourceListProvider) new ResourceListSingleProvider(info)).ToList().AsReadOnly());
		}

		protected override void Select(ResourceListProvider provider)
		{
			if (CanSelect(provider))
				m_fnSetSelected(provider);
		}

		readonly LibraryCatalog m_libraryCatalog;
		readonly Func<ResourceListProvider> m_fnGetSelected;
		readonly Action<ResourceListProvider> m_fnSetSelected;
		readonly Func<IEnumerable<string>> m_fnGetResourceIds;
	}
}
