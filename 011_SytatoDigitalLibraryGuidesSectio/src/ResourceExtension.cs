/*
 * Markup extension that looks up resource keys in this assembly's OurResources resource manager;
 * the key can be given at construction or left out.
 */
using System.Resources;
using Sytato.DigitalLibrary.Resources;
using Sytato.Utility.Windows.Markup;

namespace Sytato.DigitalLibrary.Guides.Sections
{
	public sealed class ResourceExtension : ResourceExtensionBase
	{
		public ResourceExtension()
		{
		}

		public ResourceExtension(string strKey) : base(strKey)
		{
		}

		protected override System.Resources.ResourceManager ResourceManager
		{
			get { return OurResources.ResourceManager; }
		}
	}
}
