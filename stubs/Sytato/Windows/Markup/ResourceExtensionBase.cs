// Stand-in for the maker's WPF utility library: a XAML markup extension that looks a key up in an assembly's string
// resources. Only what the guide sections (011) use.
using System;
using System.Resources;
using System.Windows.Markup;
using Sytato.Globalization;

namespace Sytato.Utility.Windows.Markup
{
	/// <summary>
	/// Gives the string of <see cref="Key"/> from <see cref="ResourceManager"/> in the current culture (the key itself
	/// when there is none).
	/// </summary>
	public abstract class ResourceExtensionBase : MarkupExtension
	{
		protected ResourceExtensionBase()
		{
		}

		protected ResourceExtensionBase(string key)
		{
			Key = key;
		}

		/// <summary>
		/// The key of the string.
		/// </summary>
		public string Key { get; set; }

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return (Key == null ? null : ResourceManager.GetString(Key, Culture.Current.ResourceCultureInfo)) ?? Key;
		}

		/// <summary>
		/// The string resources that keys are looked up in.
		/// </summary>
		protected abstract ResourceManager ResourceManager { get; }
	}
}
