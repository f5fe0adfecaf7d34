/*
 * Request bodies for reading and creating item revisions. Both name the client through ClientIds
 * and list the items, and null members are left out of the JSON. Only the read request has an
 * allowPartial flag, which is written only when true.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lorvinix.Sync.Server;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ItemRevisions
{
  #region GetItemRevisionsRequest

  public sealed class GetItemRevisionsRequest
  {
    [JsonProperty( "clientIds", NullValueHandling = NullValueHandling.Ignore )]
    public SyncClientIds ClientIds { get; set; }

    [JsonProperty( "items", NullValueHandling = NullValueHandling.Ignore )]
    public IEnumerable<ItemRevisionId> Items { get; set; }

    [JsonProperty( "allowPartial", DefaultValueHandling = DefaultValueHandling.Ignore )]
    [DefaultValue( false )]
    public bool AllowPartial { get; set; }
  }

  #endregion

  #region CreateItemRevisionsRequest

  /// <summary>
  /// The caller chooses the item payload type, so one request shape serves any kind of revision
  /// data.
  /// </summary>
  public sealed class CreateItemRevisionsRequest<TItemRevisionData>
  {
    [JsonProperty( "clientIds", NullValueHandling = NullValueHandling.Ignore )]
    public SyncClientIds ClientIds { get; set; }

    [JsonProperty( "items", NullValueHandling = NullValueHandling.Ignore )]
    public IEnumerable<TItemRevisionData> Items { get; set; }
  }

  #endregion
}
