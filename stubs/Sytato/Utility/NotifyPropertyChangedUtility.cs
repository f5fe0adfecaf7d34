// Stand-in for the maker's utility library: helpers for PropertyChanged events.
using System.ComponentModel;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for PropertyChanged events.
	/// </summary>
	public static partial class NotifyPropertyChangedUtility
	{
		/// <summary>
		/// True if the event tells of a change of the property: its name matches, or no name is given (all changed).
		/// </summary>
		public static bool HasChanged(PropertyChangedEventArgs e, string propertyName)
		{
			return string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName;
		}
	}
}
