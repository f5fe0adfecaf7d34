/*
 * JSON shape of one permission entry; ToString serializes it, leaving out null fields.
 */
using Sytato.Utility.Json;
using Newtonsoft.Json;

namespace Lorvinix.Sync
{
  public sealed class SyncPermission
  {
    [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
    public string Id { get; set; }
    [JsonProperty("rev", NullValueHandling = NullValueHandling.Ignore)]
    public long? RevisionNumber { get; set; }
    [JsonProperty("access", NullValueHandling = NullValueHandling.Ignore)]
    public bool? HasAccess { get; set; }

    public override string ToString()
    {
      return JsonUtility.ToJson(this);
    }
  }
}
