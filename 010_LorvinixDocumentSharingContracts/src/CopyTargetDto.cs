/*
 * Names the document a copy was made into, with its id written through
 * GuidLowerNoDashJsonConverter and a title that is left out of the JSON when null.
 */
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;
using System;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class CopyTargetDto
    {
        [JsonProperty("id")]
        [JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
        public Guid DocumentId { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
    }
}
