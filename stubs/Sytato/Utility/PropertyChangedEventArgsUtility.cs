// Stand-in for the maker's utility library: property change helpers that the guide sections (011) use.
using System.ComponentModel;

namespace Sytato.Utility
{
	/// <summary>
	/// Helpers for PropertyChanged arguments.
	/// </summary>
	public static class PropertyChangedEventArgsUtility
	{
		/// <summary>
		/// True if the arguments tell of a change of the property (or of all properties: a null or empty name).
		/// </summary>
		public static bool HasChanged(this PropertyChangedEventArgs e, string propertyName)
		{
			return string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName;
		}
	}
}
