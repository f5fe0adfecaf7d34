#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
using Sytato.Utility;
using Sytato.Utility.Preferences;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Highlighting
{
    /// <summary>
    /// Wraps user preferences under the "Highlighting" group.
    /// </summary>
    public sealed class HighlightingPreferences 
    {
        private readonly PreferencesSource m_userPreferences;

        public HighlightingPreferences(PreferencesSource userPreferences)
        {
            m_userPreferences = userPreferences;
        }

        /// <summary>
        /// Returns a preference object that can get and set the PaletteDestination for the given palette.
        /// </summary>
        public Preference<string> GetPaletteDestination(string paletteTitle)
        {
            // Each palette title gets its own destination preference inside the
            // "PaletteDestination" subgroup.
            return m_userPreferences.SelectPreferences("Highlighting", "PaletteDestination").OpenPreference<string>(paletteTitle);
        }

        /// <summary>
        /// Returns a preference of the ShortcutKeys type that can be used for reading or updating.
        /// </summary>
        public Preference<ReadOnlyDictionary<string, string>> GetKeyToStyleIdDictionaryPreference()
        {
            // The dictionary maps a shortcut key to a style ID.
            return m_userPreferences.SelectPreferences("Highlighting").OpenPreference<ReadOnlyDictionary<string, string>>("ShortcutKeys");
        }
    }
}
