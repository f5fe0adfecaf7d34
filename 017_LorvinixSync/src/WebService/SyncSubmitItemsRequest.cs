/*
 * JSON body of a submit request; canPatch is left out when false, and null client ids or items are
 * left out.
 */
using System.Collections.Generic;
using Lorvinix.Sync.Server;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Lorvinix.Sync.WebService
{
  public class SyncSubmitItemsRequest
  {
    [JsonProperty("clientIds", NullValueHandling = NullValueHandling.Ignore)]
    public SyncClientIds ClientIds { get; set; }
    [DefaultValue(false)]
    [JsonProperty("canPatch", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool CanPatch { get; set; }
    [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
    public IEnumerable<SyncItem> Items { get; set; }
  }
}
