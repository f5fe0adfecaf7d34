/*
 * Describes one error in JSON form, with an item id, an error code, a message and free-form
 * details. Null fields are left out of the output, and ToString returns that JSON, so logging an
 * instance prints its fields.
 */
using Sytato.Utility;
using Sytato.Utility.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lorvinix.Sync
{
    public class SyncErrorHack
    {
        [JsonProperty("submittedItemId", NullValueHandling = NullValueHandling.Ignore)]
        public string SubmittedItemId { get; set; }

        [JsonProperty("errorCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorCode { get; set; }

        [JsonProperty("errorMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }

        [JsonProperty("details", NullValueHandling = NullValueHandling.Ignore)]
        public JToken Details { get; set; }

        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
