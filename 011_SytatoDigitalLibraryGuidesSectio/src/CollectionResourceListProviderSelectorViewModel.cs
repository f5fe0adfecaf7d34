/*
 * Builds the choices for a resource-list selector: a fixed "all" entry followed by one entry per
 * resource collection. The selector reports the user's pick back through a callback. The initial
 * selection and the write-back both go through delegates supplied at construction, so the class
 * keeps no selection state of its own. GenerateResourceListProvidersCore runs as an async step
 * sequence. It starts on the synchronization context, where it raises the change notification and
 * builds the predefined list, then moves to the thread pool to fetch and sort the collections.
 * Select maps a chosen collection entry back to its collection info, and passes null for any other
 * entry.
 */
namespace Sytato.DigitalLibrary.Guides.Sections
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Sytato.DigitalLibrary.Utility;
    using Sytato.DigitalLibrary.ViewModels.ResourceList;
    using Sytato.Utility;
    using Sytato.Utility.Threading;

    [ObjectiveCVisible]
    public class CollectionResourceListProviderSelectorViewModel : FilteredResourceListProviderSelectorViewModel
    {
        private readonly ResourceCollectionManager m_resourceCollectionManager;
        private readonly LibraryCatalog            m_libraryCatalog;
        /// <summary>
        /// Invoked on every read of InitialSelectedItem, so the value follows the caller's current
        /// selection rather than a stored snapshot.
        /// </summary>
        private readonly Func<ResourceListProvider>           m_fnGetSelectedResources;
        /// <summary>
        /// Receives the picked collection's info, or null when the pick is not a collection entry.
        /// </summary>
        private readonly Action<ResourceCollectionInfo>       m_fnSetCollectionInfo;
        private readonly string                    m_strAllProviderTitle;

        public CollectionResourceListProviderSelectorViewModel(
            ResourceCollectionManager resourceCollectionManager, 
            LibraryCatalog            libraryCatalog,
            Func<ResourceListProvider>            fnGetSelectedResources,
            Action<ResourceCollectionInfo>        fnSetCollectionInfo,
            string                    strAllProviderTitle)
        {
            m_resourceCollectionManager = resourceCollectionManager;
            m_libraryCatalog            = libraryCatalog;
            m_fnGetSelectedResources    = fnGetSelectedResources;
            m_fnSetCollectionInfo       = fnSetCollectionInfo;
            m_strAllProviderTitle       = strAllProviderTitle;
        }

        public override ResourceListProvider InitialSelectedItem
        {
            get {
                return m_fnGetSelectedResources();
            }
        }

        public override ResourceListProvider GetBestMatching(ResourceListProvider provider)
        {
            // Returns the argument unchanged, with no lookup against the generated list, so
            // matching relies on the caller passing the same provider object.
            return provider;
        }

        protected override List<ResourceListProvider> GetPredefinedResourceListProvidersCore()
        {
            return new List<ResourceListProvider> { new ResourceListAllProvider(m_strAllProviderTitle) };
        }

        protected override IEnumerable<AsyncAction> GenerateResourceListProvidersCore(
            ResourceListProviderSelectorViewModel model)
        {
            // The steps up to the next switch run on the synchronization context, so the property
            // change below is raised there.
            yield return AsyncActions.SwitchToSyncContext;
            var libraryCatalog = m_libraryCatalog;
            var resourceCollectionManager = m_resourceCollectionManager;
            // Tells listeners that InitialSelectedItem may have changed, so they re-read it
            // through m_fnGetSelectedResources.
            RaisePropertyChanged(InitialSelectedItemProperty);
            var lstResult      = GetPredefinedResourceListProvidersCore();
            // Fetching and sorting the collections runs off the synchronization context.
            yield return AsyncActions.SwitchToThreadPool;
            var collInfo = resourceCollectionManager.GetResourceCollections();
            // Sorted by Kind first, then by title, ignoring case under the current culture. For
            // example, titles "beta" and "Alpha" of equal Kind come out Alpha, beta. All of them
            // follow the predefined "all" entry.
            lstResult.AddRange(collInfo
                .OrderBy(c => c.Kind)
                .ThenBy(c => c.Title, StringComparer.CurrentCultureIgnoreCase)
                .Select(c => new ResourceListCollectionProvider(c, libraryCatalog))
                .Cast<ResourceListProvider>());

            // The sequence ends by returning the list as a read-only wrapper.
            yield return AsyncActions.Return(lstResult.AsReadOnly());
        }

        protected override void Select(ResourceListProvider provider)
        {
            // Only a ResourceListCollectionProvider is resolved, by its collection name, to
            // collection info. The "all" entry and any other provider pass null to the callback.
            m_fnSetCollectionInfo(
                provider is ResourceListCollectionProvider
                    ? m_resourceCollectionManager.GetResourceCollection(((ResourceListCollectionProvider) provider).CollectionName, false)
                    : null);
        }
    }
}
