/*
 * Wraps an optional document id: when null the "id" key is omitted, otherwise it is written
 * through GuidLowerNoDashJsonConverter.
 */
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;
using System;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class DocumentIdDto
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
        public Guid? DocumentId { get; set; }
    }
}
