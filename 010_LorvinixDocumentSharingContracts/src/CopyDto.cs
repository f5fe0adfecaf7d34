/*
 * Holds a document's copy details under "copy" in DocumentDto: an optional target and source
 * document, a date written through the UTC ISO converter, and an outdated flag.
 */
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;
using System;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class CopyDto
    {
        /// <summary>
        /// DefaultValueHandling.Ignore drops the key when the flag is false, so "outdated" appears
        /// only when true and a missing key reads back as false.
        /// </summary>
        [JsonProperty("outdated", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsOutdated { get; set; }

        [JsonProperty("date")]
        [JsonConverter(typeof(IsoDateTimeUtcJsonConverter))]
        public DateTime Date { get; set; }

        [JsonProperty("target", NullValueHandling = NullValueHandling.Ignore)]
        public CopyTargetDto Target { get; set; }

        [JsonProperty("source", NullValueHandling = NullValueHandling.Ignore)]
        public CopySourceDto Source { get; set; }
    }
}
