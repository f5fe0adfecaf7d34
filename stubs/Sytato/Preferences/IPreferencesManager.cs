// Stand-in for the maker's preferences library: a store of preference values by key.
namespace Sytato.Utility.Preferences
{
	/// <summary>
	/// Stores preference values by key.
	/// </summary>
	public interface IPreferencesManager
	{
		/// <summary>
		/// The value stored under the key, or default(T) if there is none.
		/// </summary>
		T GetPreferenceValue<T>(string key);

		/// <summary>
		/// Stores the value under the key.
		/// </summary>
		void SetPreferenceValue<T>(string key, T value);

		/// <summary>
		/// Removes the value stored under the key.
		/// </summary>
		void DeletePreferenceValue(string key);
	}
}
