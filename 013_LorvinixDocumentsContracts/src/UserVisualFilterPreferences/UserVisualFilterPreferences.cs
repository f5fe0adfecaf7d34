/*
 * Gives access to one named visual filter preference stored in a PreferencesSource, and defines
 * the JSON shape of that preference. The constructor rejects null arguments. Each read then
 * selects the UserVisualFilters section and opens the preference named by the filter name.
 */
using System;
using System.Collections.ObjectModel;
using Sytato.Utility;
using Sytato.Utility.Preferences;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.UserVisualFilterPreferences
{
  public class UserVisualFilterPreferences
  {
    public UserVisualFilterPreferences( PreferencesSource preferencesSource, string userVisualFilterName )
    {
      if ( userVisualFilterName == null )
        throw new ArgumentNullException( "userVisualFilterName" );
      if ( preferencesSource == null )
        throw new ArgumentNullException( "preferencesSource" );

      m_userVisualFilterName = userVisualFilterName;
      m_preferencesSource = preferencesSource;
    }

    public Preference<UserVisualFilterPreference> UserVisualFilterPreference
    {
      get
      {
        return UserVisualFilterPreferencesSource.OpenPreference<UserVisualFilterPreference>( m_userVisualFilterName );
      }
    }

    /// <summary>
    /// Protected, so derived classes reach the same UserVisualFilters section; the section is
    /// selected again on each call.
    /// </summary>
    protected PreferencesSource UserVisualFilterPreferencesSource
    {
      get
      {
        return m_preferencesSource.SelectPreferences( "UserVisualFilters" );
      }
    }

    private readonly PreferencesSource m_preferencesSource;
    private readonly string m_userVisualFilterName;
  }

  public class UserVisualFilterPreference
  {
    /// <summary>
    /// IsEnabled is written only when true, and Exceptions only when non-null.
    /// </summary>
    [JsonProperty( "enabled", DefaultValueHandling = DefaultValueHandling.Ignore )]
    public bool IsEnabled { get; set; }

    [JsonProperty( "exceptions", NullValueHandling = NullValueHandling.Ignore )]
    public ReadOnlyCollection<string> Exceptions { get; set; }
  }
}
