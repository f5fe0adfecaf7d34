/*
 * Request body for fetching clippings item revisions; a null ClientIds or Items is left out of the
 * JSON entirely.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lorvinix.Sync.Server;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ClippingsDocs
{
  public sealed class GetClippingsItemsRequest
  {
    [JsonProperty( "clientIds", NullValueHandling = NullValueHandling.Ignore )]
    public SyncClientIds ClientIds { get; set; }

    [JsonProperty( "items", NullValueHandling = NullValueHandling.Ignore )]
    public IEnumerable<ClippingsItemRevisionId> Items { get; set; }

    /// <summary>
    /// With DefaultValueHandling.Ignore and a false default, allowPartial appears in the JSON only
    /// when it is true.
    /// </summary>
    [JsonProperty( "allowPartial", DefaultValueHandling = DefaultValueHandling.Ignore )]
    [DefaultValue( false )]
    public bool AllowPartial { get; set; }
  }
}
