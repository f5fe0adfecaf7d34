/*
 * Declares an abstract base that adds no members to FilteredResourceListProviderSelectorViewModel.
 */
using System.Windows;
using Sytato.DigitalLibrary.ViewModels.ResourceList;
using Sytato.Utility.Threading;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	public abstract class ResourceCollectionResourceListProviderSelector : FilteredResourceListProviderSelectorViewModel
	{
	}
}
