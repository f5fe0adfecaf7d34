/*
 * Identifies the document a copy came from, with its publication date and, when present, its
 * creator. The id goes through GuidLowerNoDashJsonConverter and the date through the UTC ISO
 * converter.
 */
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;
using System;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class CopySourceDto
    {
        [JsonProperty("id")]
        [JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
        public Guid DocumentId { get; set; }

        [JsonProperty("publicationDate")]
        [JsonConverter(typeof(IsoDateTimeUtcJsonConverter))]
        public DateTime PublicationDate { get; set; }

        [JsonProperty("creator", NullValueHandling = NullValueHandling.Ignore)]
        public UserDto Creator { get; set; }
    }
}
