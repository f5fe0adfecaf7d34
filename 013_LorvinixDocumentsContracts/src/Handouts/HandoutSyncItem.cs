/*
 * Models a handout as a sync item with a title, XML content and reference strings, and maps GUIDs
 * to string ids and back. Cloning uses the base CloneCore pattern through a private copy
 * constructor. MergeChanges combines a three-way merge triple, and the two overrides supply the
 * handout-specific equivalence and validation rules.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Json;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Handouts
{
  public sealed class HandoutSyncItem : SyncItem
  {
    public static readonly long DefaultRankGap = 1000000000;
    public const string ServiceName = "Handouts";

    public HandoutSyncItem()
    {
    }

    private HandoutSyncItem( HandoutSyncItem source )
      : base( source )
    {
      Title = source.Title;
      Xml = source.Xml;
      References = source.References;
    }

    [JsonProperty( "title", NullValueHandling = NullValueHandling.Ignore )]
    public string Title { get; set; }

    [JsonProperty( "xml", NullValueHandling = NullValueHandling.Ignore )]
    public string Xml { get; set; }

    [JsonProperty( "references", NullValueHandling = NullValueHandling.Ignore )]
    public ReadOnlyCollection<string> References { get; set; }

    public static string ConvertGuidToId( Guid guid )
    {
      return GuidUtility.ToLowerNoDashString( guid );
    }

    public static Guid ConvertIdToGuid( string id )
    {
      Guid guid;
      // Round-trip check: the id is accepted only if it equals the string ConvertGuidToId produces
      // for the parsed GUID, so any other spelling of a valid GUID fails.
      if ( !GuidUtility.TryParse( id, out guid ) || id != ConvertGuidToId( guid ) )
        throw new SyncItemException( "ID must be a GUID in the default format." );

      return guid;
    }

    public HandoutSyncItem Clone()
    {
      return (HandoutSyncItem)CloneCore();
    }

    public static HandoutSyncItem MergeChanges( MergeTriple<HandoutSyncItem> mergeTriple )
    {
      // Starting from a clone of the newer item keeps its References and base state; only Title
      // and Xml are merged per property.
      var merged = mergeTriple.Newer.Clone();

      merged.Title = mergeTriple.MergeProperty( x => x.Title );
      merged.Xml = mergeTriple.MergeProperty( x => x.Xml );

      return merged;
    }

    protected override bool IsEquivalentToCore( SyncItem other )
    {
      HandoutSyncItem typedOther = other as HandoutSyncItem;
      // References are not compared, so handouts that differ only in references count as
      // equivalent.
      return typedOther != null
             && Title == typedOther.Title
             && Xml == typedOther.Xml;
    }

    protected override SyncItem CloneCore()
    {
      return new HandoutSyncItem( this );
    }

    protected override void ValidateCore()
    {
      // Title fails only on null, while Xml also fails when IsNullOrEmpty reports it empty; a null
      // References list passes but null entries do not.
      if ( Title == null )
        throw new SyncItemException( "Handout must have a title" );

      if ( Xml.IsNullOrEmpty() )
        throw new SyncItemException( "Handout must have an xml content" );

      if ( References != null && References.Any( item => item == null ) )
        throw new SyncItemException( "Handout cannot have empty reference" );
    }
  }
}
