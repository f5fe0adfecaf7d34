/*
 * Describes a document's collaboration and sits under "collaboration" in DocumentDto: an optional
 * group, a date written through the UTC ISO converter, a collaborator count and an optional
 * connection flag.
 */
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;
using System;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class CollaborationDto
    {
        [JsonProperty("group", NullValueHandling = NullValueHandling.Ignore)]
        public GroupDto Group { get; set; }

        [JsonProperty("date")]
        [JsonConverter(typeof(IsoDateTimeUtcJsonConverter))]
        public DateTime Date { get; set; }

        [JsonProperty("collaboratorCount")]
        public int CollaboratorCount { get; set; }

        /// <summary>
        /// Nullable so that an unknown value is left out of the JSON instead of being written as
        /// false.
        /// </summary>
        [JsonProperty("isConnected", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsConnected { get; set; }
    }
}
