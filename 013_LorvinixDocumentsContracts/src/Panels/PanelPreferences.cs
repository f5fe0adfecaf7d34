/*
 * Gives typed access to per-panel user preferences: each property reopens its preference from a
 * source scoped by SelectPreferences with "Panel" and the panel kind name. The guide subclass
 * fixes the kind to "Guides", narrows the scope further by template name when one is given, and
 * adds an IsCollapsed group holding one flag per section.
 */
namespace Lorvinix.Documents.Contracts.Panels
{
    using Sytato.Utility;
    using Sytato.Utility.Preferences;

    public class PanelPreferences
    {
        private readonly PreferencesSource m_userPreferences;
        private readonly string m_panelKindName;

        public PanelPreferences(PreferencesSource userPreferences, string panelKindName)
        {
            m_userPreferences = userPreferences;
            m_panelKindName = panelKindName;
        }
        public Preference<string> FloatingWindowPlacement
        {
            get { return GetPreferencesSource().OpenPreference<string>("FloatingWindowPlacement"); }
        }

        public Preference<ParametersDictionary> Settings
        {
            get { return GetPreferencesSource().OpenPreference<ParametersDictionary>("Settings"); }
        }

        /// <summary>
        /// Virtual so a subclass can narrow the scope; both properties call it on every get, so
        /// nothing is cached and an override changes every preference they open.
        /// </summary>
        protected virtual PreferencesSource GetPreferencesSource()
        {
            return m_userPreferences.SelectPreferences("Panel", m_panelKindName);
        }
    }

    public sealed class GuidePanelPreferences : PanelPreferences
    {
        private readonly string m_templateName;

        public GuidePanelPreferences(PreferencesSource userPreferences, string templateName)
            : base(userPreferences, "Guides")
        {
            m_templateName = templateName;
        }

        public Preference<bool?> IsCollapsed(string sectionSettingsName)
        {
            // Each section name opens its own nullable flag inside an IsCollapsed group under the
            // guide scope, which already includes the template when one is set.
            return
                GetPreferencesSource()
                    .SelectPreferences("IsCollapsed")
                    .OpenPreference<bool?>(sectionSettingsName);
        }

        protected override PreferencesSource GetPreferencesSource()
        {
            var preferencesSource = base.GetPreferencesSource();
            // With a null or empty template name the guide preferences stay at the shared Guides
            // scope; otherwise each template gets its own nested scope, e.g. template X selects
            // Panel/Guides and then X.
            if (!string.IsNullOrEmpty(m_templateName))
            {
                preferencesSource = preferencesSource.SelectPreferences(m_templateName);
            }

            return preferencesSource;
        }
    }
}
