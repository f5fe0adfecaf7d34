// Stand-in for the maker's preferences library: one preference value, read and written through its manager.
namespace Sytato.Utility.Preferences
{
	/// <summary>
	/// One preference value under a key of a preferences manager.
	/// </summary>
	public sealed class Preference<T>
	{
		internal Preference(IPreferencesManager preferencesManager, string key)
		{
			m_preferencesManager = preferencesManager;
			m_key = key;
		}

		/// <summary>
		/// The stored value, or default(T) if none is stored.
		/// </summary>
		public T GetValue()
		{
			return m_preferencesManager.GetPreferenceValue<T>(m_key);
		}

		/// <summary>
		/// Stores the value.
		/// </summary>
		public void SetValue(T value)
		{
			m_preferencesManager.SetPreferenceValue(m_key, value);
		}

		readonly IPreferencesManager m_preferencesManager;
		readonly string m_key;
	}
}
