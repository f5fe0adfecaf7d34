/*
 * Holds one yes-or-no flag per document operation, each serialized with Newtonsoft.Json under the
 * camel-case key named in its attribute. DocumentDto carries it under "actions", so a client can
 * read which operations are open for that document.
 */
using Newtonsoft.Json;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class AvailableActionsDto
    {
        /// <summary>
        /// None of these flags sets a null or default handling, so each one is written every time,
        /// false included.
        /// </summary>
        [JsonProperty("duplicate")]
        public bool Duplicate { get; set; }

        [JsonProperty("rename")]
        public bool Rename { get; set; }

        [JsonProperty("delete")]
        public bool Delete { get; set; }

        [JsonProperty("undelete")]
        public bool Undelete { get; set; }

        [JsonProperty("collaborate")]
        public bool Collaborate { get; set; }

        [JsonProperty("endCollaboration")]
        public bool EndCollaboration { get; set; }

        [JsonProperty("connect")]
        public bool Connect { get; set; }

        [JsonProperty("disconnect")]
        public bool Disconnect { get; set; }

        [JsonProperty("publish")]
        public bool Publish { get; set; }

        [JsonProperty("updatePublication")]
        public bool UpdatePublication { get; set; }

        [JsonProperty("withdrawPublication")]
        public bool WithdrawPublication { get; set; }

        [JsonProperty("copy")]
        public bool Copy { get; set; }

        [JsonProperty("updateCopy")]
        public bool UpdateCopy { get; set; }
    }
}
