/*
 * Gives one named resource-word section its stored view-mode preference, found in the
 * "GuideSections" group under that section name.
 */
using Sytato.Utility.Preferences;

namespace Sytato.DigitalLibrary.Guides.Sections
{
   public class ResourceWordSectionPreferences
   {
      public ResourceWordSectionPreferences( PreferencesSource preferencesSource, string resourceWordSectionName )
      {
         m_preferencesSource = preferencesSource;
         m_resourceWordSectionName = resourceWordSectionName;
      }

      public Preference<string> ViewMode
      {
         get
         {
            // The preference group is selected again on every read, so this class keeps no
            // preference object of its own.
            return m_preferencesSource.SelectPreferences( "GuideSections", m_resourceWordSectionName ).OpenPreference<string>( "ViewMode" );
         }
      }

      private readonly PreferencesSource m_preferencesSource;
      private readonly string m_resourceWordSectionName;
   }
}
