/*
 * Declares the JSON shapes stored in per-resource preferences and a ResourcePreferences accessor
 * that exposes them. ResourcePreferences keeps the user's PreferencesSource and a resource id.
 * Each accessor first narrows to the "Resource" section for that id and then opens a typed
 * preference by name, sometimes with a second key such as an article id or a toggle id.
 */
using System;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Sytato.Utility.Preferences;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Resources
{
  public class VisualBookmarkPreference
  {
    /// <summary>
    /// A zero Elapsed is left out of the JSON, because DefaultValueHandling.Ignore drops default
    /// values.
    /// </summary>
    [JsonProperty( "lap", DefaultValueHandling = DefaultValueHandling.Ignore )]
    public int Elapsed { get; set; }

    // Date time when the bookmark was modified.
    [JsonProperty( "mod", DefaultValueHandling = DefaultValueHandling.Ignore )]
    [JsonConverter( typeof( IsoDateTimeUtcJsonConverter ) )]
    public DateTime LastModified { get; set; }

    [JsonProperty( "pos", NullValueHandling = NullValueHandling.Ignore )]
    public string Position { get; set; }
  }

  /// <summary>
  /// Narrator writes its resource id only when it is non-null, and IsSystem only when it is true.
  /// </summary>
  public class Narrator
  {
    [JsonProperty( "res", NullValueHandling = NullValueHandling.Ignore )]
    public string ResourceId { get; set; }

    [JsonProperty( "system", DefaultValueHandling = DefaultValueHandling.Ignore )]
    public bool IsSystem { get; set; }
  }

  #region ResourcePreferences class

  public sealed class ResourcePreferences
  {
    #region Fields/Constructor

    private readonly PreferencesSource m_userPreferences;
    private readonly string m_resourceId;

    public ResourcePreferences( PreferencesSource userPreferences, string resourceId )
    {
      // Only the resource id is checked here; userPreferences is stored as given and is first used
      // when an accessor reads ResourcePreferencesSource.
      if ( string.IsNullOrEmpty( resourceId ) )
        throw new ArgumentException( "Resource ID must not be null or empty.", "resourceId" );

      m_userPreferences = userPreferences;
      m_resourceId = resourceId;
    }

    /// <summary>
    /// Recomputed on every access rather than cached, it scopes each preference under the Resource
    /// section keyed by this resource id.
    /// </summary>
    private PreferencesSource ResourcePreferencesSource
    {
      get { return m_userPreferences.SelectPreferences( "Resource", m_resourceId ); }
    }

    #endregion

    #region Preference accessors

    public Preference<ResourceNavigationPosition> Position
    {
      get { return ResourcePreferencesSource.OpenPreference<ResourceNavigationPosition>( "Position" ); }
    }

    public Preference<int> GetMediaPosition( string articleId )
    {
      // Media positions are kept per article, so a null or empty article id is rejected before a
      // preference key is formed.
      if ( string.IsNullOrEmpty( articleId ) )
        throw new ArgumentException( "article id cannot be null or just whitespace", "articleId" );

      return ResourcePreferencesSource.OpenPreference<int>( "MediaPosition", articleId );
    }

    public Preference<System.Collections.Generic.HashSet<TextAlignmentCellRowKind>> VisibleReverseInterlinearRows
    {
      get { return ResourcePreferencesSource.OpenPreference<System.Collections.Generic.HashSet<TextAlignmentCellRowKind>>( "VisibleReverseInterlinearRows" ); }
    }

    public Preference<bool?> IsInlineDisplayOptionsEnabled
    {
      get { return ResourcePreferencesSource.OpenPreference<bool?>( "IsInlineDisplayOptionsEnabled" ); }
    }

    public Preference<ReadOnlyDictionary<string,bool>> InlineDisplayOptions
    {
      get { return ResourcePreferencesSource.OpenPreference<ReadOnlyDictionary<string,bool>>( "InlineDisplayOptions" ); }
    }
    
    public Preference<System.Collections.ObjectModel.ReadOnlyCollection<VisualBookmarkPreference>> VisualBookmarks
    {
      get { return ResourcePreferencesSource.OpenPreference<System.Collections.ObjectModel.ReadOnlyCollection<VisualBookmarkPreference>>( "VisualBookmarks" ); }
    }

    public Preference<Narrator> Narrator
    {
      // Narrator and ShowWordIndicator sit together under the Narration group and use two-part
      // names instead of one.
      get { return ResourcePreferencesSource.OpenPreference<Narrator>( "Narration", "Narrator" ); }
    }

    public Preference<bool?> ShowWordIndicator
    {
      get { return ResourcePreferencesSource.OpenPreference<bool?>( "Narration", "ShowWordIndicator" ); }
    }
    
    /// <summary>
    /// Unlike GetMediaPosition, this passes the toggle id through without checking it.
    /// </summary>
    public Preference<bool> IsToggleExpanded( string toggleId )
    {
      return ResourcePreferencesSource.OpenPreference<bool>( "IsToggleExpanded", toggleId );
    }

    #endregion
  }

  #endregion
}
