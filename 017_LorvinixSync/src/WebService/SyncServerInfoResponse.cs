/*
 * JSON shape of the server info: an id, plus a version under "v" that is left out when it equals
 * 0, the current version.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Lorvinix.Sync.WebService
{
    public class SyncServerInfoResponse
    {
        public const int CurrentVersion = 0;

        [DefaultValue(0)]
        [JsonProperty("v", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Version { get; set; }

        [JsonProperty("serverId", NullValueHandling = NullValueHandling.Ignore)]
        public string ServerId { get; set; }

    }
}
