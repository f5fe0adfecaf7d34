/*
 * Builds the list of resources offered by a reverse interlinear resource picker. It gathers the
 * resource ids tied to reverse interlinears and keeps those whose reverse interlinear data is a
 * Bible. It returns them after a default entry and a separator. The list is produced as a sequence
 * of async steps: first the UI side is told the initial selection may have changed, then the
 * catalog lookups run on the thread pool. Reading and writing the selection goes through the
 * getter and setter the caller passes in, so the selection state lives outside this class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Sytato.DigitalLibrary.Resources;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.Utility;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
    [ObjectiveCVisible]
    public class ReverseInterlinearResourceListProviderSelectorViewModel : FilteredResourceListProviderSelectorViewModel
    {
        private readonly Func<ResourceListProvider> m_fnGetSelectedItem;
        private readonly Action<ResourceListProvider> m_fnSetSelectedItem;
        private readonly LanguageName? m_language;
        private readonly LibraryCatalog m_libraryCatalog;
        private readonly ReverseInterlinearManager m_resourceReverseInterlinearManager;

        public ReverseInterlinearResourceListProviderSelectorViewModel(ReverseInterlinearManager reverseInterlinearManager, LanguageName? language, LibraryCatalog libraryCatalog, Func<ResourceListProvider> fnGetSelectedItem, Action<ResourceListProvider> fnSetSelectedItem)
        {
            m_resourceReverseInterlinearManager = reverseInterlinearManager;
            m_language = language;
            m_libraryCatalog = libraryCatalog;
            m_fnGetSelectedItem = fnGetSelectedItem;
            m_fnSetSelectedItem = fnSetSelectedItem;
        }

        public bool HideOpenProvider { get; set; }

        public override ResourceListProvider InitialSelectedItem
        {
            get
            {
                // Access is verified before the caller-supplied getter is invoked.
                this.VerifyAccess();
                return m_fnGetSelectedItem.Invoke();
            }
        }

        public override ResourceListProvider GetBestMatching(ResourceListProvider provider)
        {
            // Only single-resource entries count as a match; the default entry, the separator or
            // any other provider type yields null.
            ResourceListProvider bestMatch = null;
            if (provider is ResourceListSingleProvider)
                bestMatch = provider;
            return bestMatch;
        }

        protected override IEnumerable<AsyncAction> GenerateResourceListProvidersCore(ResourceListProviderSelectorViewModel model)
        {
            yield return AsyncActions.SwitchToSyncContext;
            // This is raised on the synchronization context so bindings re-read
            // InitialSelectedItem, which calls the caller's getter, before the slower lookups move
            // to the thread pool.
            RaisePropertyChanged(InitialSelectedItemProperty);
            yield return AsyncActions.SwitchToThreadPool;

            IEnumerable<String> rids;
            if (m_language != null)
            {
                rids = m_resourceReverseInterlinearManager.GetAssociatedResourceForReverseInterlinearLanguage(m_language.Value);
            }
            else
            {
                // Without a language, every reverse interlinear is mapped to its associated
                // resource id. Distinct collapses duplicates, so two interlinears tied to the same
                // resource give one entry.
                rids = m_resourceReverseInterlinearManager.GetAllReverseInterlinears().Select(x => m_resourceReverseInterlinearManager.GetAssociatedResourceForReverseInterlinear(x)).Distinct();
            }
            yield return AsyncActions.AllowCancel;
            // The order is fixed: the default Bible entry first, then a blank separator, then the
            // catalog resources.
            List<ResourceListProvider> data = new List<ResourceListProvider>();
            data.Add(new ResourceListDefaultProvider(OurResources.DefaultBibleForTranslation));
            data.Add(new ResourceListSeparatorProvider(" "));
            // Only ids whose associated reverse interlinear data type is a BibleDataType are
            // looked up. Results are sorted by abbreviated title, so titles B and A appear as A,
            // B.
            data.AddRange(m_libraryCatalog.GetResourceInfos(rids.Where(x => (m_resourceReverseInterlinearManager.GetAssociatedReverseInterlinearResourceDataType(x) as Sytato.DataTypes.Bible.BibleDataType) != null), ResourceListSingleProvider.RequiredFields).OrderBy(x => x.AbbreviatedTitle).Select(x => new ResourceListSingleProvider(x)));

            yield return AsyncActions.Return(data.AsReadOnly());
        }

        protected override void Select(ResourceListProvider provider)
        {
            // Providers rejected by CanSelect are ignored, so the caller's setter never receives
            // them.
            if (CanSelect(provider))
                m_fnSetSelectedItem.Invoke(provider);
        }
    }
}
