using Sytato.DigitalLibrary.Guides.Sections;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Sytato.Utility.Preferences;

namespace Sytato.DigitalLibrary
{
    /// <summary>
    /// Encapsulates the migration strategy for <see cref="ResourceWordSection"/> to
    /// the new preference package <see cref="ResourceWordSectionPreferences" /> .
    /// </summary>
    public class ResourceWordSectionMigrationStrategy
        : PreferencesMigrationStrategy<ResourceWordSectionMigrationData>
    {
        /// <summary> Constructor </summary>
        /// <param name="preferencesSource">Where the new preferences should be stored</param>
        /// <param name="resourceWordSectionName">the name of the ResourceWordSection</param>
        public ResourceWordSectionMigrationStrategy(PreferencesSource preferencesSource, string resourceWordSectionName)
            : base(GetSyncV1PreferenceTypeNameFromName(resourceWordSectionName))
        {
            // The source and name are kept so MigrateCore can create the new preferences object
            // for this section.
            m_preferencesSource = preferencesSource;
            m_name = resourceWordSectionName;
        }

        /// <summary> Since ResourceWordSection has many types that all do largely the same thing (migrate the ViewMode property),
        /// the name of the preference type must change depending on the section name </summary>
        /// <returns>
        /// The string form of the sync preference name that corresponds to this ResourceWordSection
        /// </returns>
        /// <exception cref="System.ArgumentException">
        /// Throws an ArgumentException if the specified name does not correspond to a sync v1
        /// preference type.
        /// </exception>
        private static string GetSyncV1PreferenceTypeNameFromName(string name)
        {
            // Each section name maps to its own sync v1 type name, so one strategy class serves
            // every section.
            switch (name)
            {
                case "Illustrations":
                    return "IllustrationsSectionViewModePreferences";
                case "PreachingThemes":
                    return "PreachingThemesSectionViewModePreferences";
                case "Topics":
                    return "TopicsSectionViewModePreferences";
                default:
                    // Failing here means a strategy can never be built for a name with no v1 type.
                    throw new System.ArgumentException(StringUtility.FormatInvariant("No migration for sync v1 preference named {0}", name), "name");
            }
        }

        /// <summary>
        /// Actually do the migration, in this case migrating the view mode data from sync v1 into
        /// a new preference value in sync v2, but only if a migrated value for the associated
        /// class was not already present
        /// </summary>
        /// <param name="preferenceName">
        /// The name of the preference we're migrating
        /// </param>
        /// <param name="migrationData">
        /// The migration data we've loaded from disk
        /// </param>
        protected override void MigrateCore(string preferenceName, ResourceWordSectionMigrationData migrationData)
        {
            // only migrate if the passed in preference name matches the string representation of
            // the preference type we're converting.
            if (preferenceName == GetSyncV1PreferenceTypeNameFromName(m_name))
            {
                // create a ResourceWordSectionPreferences object that will use the current migrationData
                ResourceWordSectionPreferences resourceWordSectionPreferences = new ResourceWordSectionPreferences(m_preferencesSource, m_name);
                // A value already present in the new preferences is left alone, so running the
                // migration again never overwrites what the user chose.
                if (resourceWordSectionPreferences.ViewMode.GetValue() == null)
                {
                    // currently we only support one sync v1 preference source
                    // so it is ok to just always check the default value
                    resourceWordSectionPreferences.ViewMode.SetValue(System.Convert.ToString(migrationData.ViewMode.GetValueOrDefault(ResourceWordsSectionViewMode.Tags)));
                }
            }
        }

        /// <summary> The place where the new preferences we create should be stored. </summary>
        private readonly PreferencesSource m_preferencesSource;

        /// <summary> The name of the section to migrate. </summary>
        private readonly string m_name;
    }

    /// <summary>
    /// Encapsulates the migration data to convert from sync v1 format to sync v2 format
    /// </summary>
    public class ResourceWordSectionMigrationData : Sytato.DigitalLibrary.IMigrationData
    {
        /// <summary>
        /// The mode to which the section resource's should be set [null if no mode is set]
        /// </summary>
        public ResourceWordsSectionViewMode? ViewMode { get; set; }

        /// <see cref="Sytato.DigitalLibrary.IMigrationData" />
        public void LoadFromXml(System.Xml.XmlReader reader)
        {
            // A missing attribute leaves ViewMode null, and an unknown value also becomes null, so
            // migration then writes Tags.
            ViewMode = reader.GetAttribute(c_viewModeElementName).IfNotNull((string strMode) => LoadViewModeFromString(strMode));
        }

        /// <summary> Loads a ResourceWordSectionViewMode from the specified string </summary>
        private static ResourceWordsSectionViewMode? LoadViewModeFromString(string kindString)
        {
            // Matching is exact and case-sensitive, so "Tags" does not match and gives null.
            switch (kindString)
            {
                case c_cloudName:
                    return ResourceWordsSectionViewMode.Cloud;
                case c_listName:
                    return ResourceWordsSectionViewMode.List;
                case c_tagsName:
                    return ResourceWordsSectionViewMode.Tags;
                default:
                    return null;
            }
        }

        // local constants for the view mode names
        private const string c_tagsName = "tags";
        /// <summary>
        /// These names must match the attribute values stored in sync v1 data.
        /// </summary>
        private const string c_cloudName = "cloud";
        private const string c_listName = "list";

        /// <summary> Returns the name of the Xml attribute that indicates the ViewMode. </summary>
        private const string c_viewModeElementName = "ViewMode";
    }
}
