using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sytato.Utility.Json;

namespace Lorvinix.Sync
{
    /// <summary>
    /// Acts as a placeholder and an error indicator in place of an
    /// expected <see cref="SyncData"/> in a <see cref="SyncResult"/>.
    /// </summary>
    /// <remarks>
    /// Forwards compatible with new properties in the server response.
    /// </remarks>
    public class SyncError
    {
        /// <summary>
        /// Gets or sets the ID of the item that was submitted to the server,
        /// which contains the error.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string SubmittedItemId { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets a message describing the error and how to fix it.
        /// </summary>
        /// <remarks>
        /// It is only intended for displaying to a developer.
        /// </remarks>
        [JsonProperty("msg", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets additional details about the error.
        /// </summary>
        [JsonProperty("details", NullValueHandling = NullValueHandling.Ignore)]
        public JToken Details { get; set; }

        /// <summary>
        /// Excluded from serialization, so ToString and any JSON output leave it out.
        /// </summary>
        [JsonIgnore]
        public JToken DebugDetails { get; set; }

        /// <summary>
        /// Serializes to JSON. Null fields are omitted because of NullValueHandling.Ignore.
        /// </summary>
        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
