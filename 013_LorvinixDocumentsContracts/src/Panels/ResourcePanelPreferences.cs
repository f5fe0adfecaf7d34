using Sytato.Utility.Preferences;

namespace Lorvinix.Documents.Contracts.Panels
{
    /// <summary>
    /// Contains preferences for the resource panel.
    /// </summary>
    public sealed class ResourcePanelPreferences : PanelPreferences
    {
        private readonly string m_resourceId;

        /// <summary>
        /// Constructs a <see cref="ResourcePanelPreferences"/> instance.
        /// </summary>
        /// <param name="userPreferences">Data model to read from and write to.</param>
        /// <param name="resourceId">Id of the resource.</param>
        public ResourcePanelPreferences(PreferencesSource userPreferences, string resourceId)
            : base(userPreferences, "Resource")
        {
            m_resourceId = resourceId;
        }

        /// <summary>
        /// Contains commonly used preferences that are not specific to a resource.
        /// </summary>
        public ResourceViewGeneralPreferences GeneralPreferences
        {
            get
            {
                // Reads from the base source before the resource id is applied, so general
                // preferences are shared across all resources.
                return new ResourceViewGeneralPreferences(
                    base.GetPreferencesSource().SelectPreferences("General"));
            }
        }

        /// <inheritdoc />
        protected override PreferencesSource GetPreferencesSource()
        {
            var source = base.GetPreferencesSource();
            // With a null or empty resource id the panel's preferences are read from the unscoped
            // base source.
            if (!string.IsNullOrEmpty(m_resourceId))
            {
                source = source.SelectPreferences(m_resourceId);
            }
            return source;
        }
    }
}
