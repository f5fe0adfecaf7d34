/*
 * Exposes a public, mutable static service name string for the preferences area.
 */
namespace Lorvinix.Documents.Contracts.LorvinixPreferences
{
    public static class LorvinixPreferencesUtility
    {
        public static string ServiceName = "Prefs";
    }
}
