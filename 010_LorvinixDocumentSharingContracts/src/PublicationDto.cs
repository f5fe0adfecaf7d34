using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class PublicationDto
    {
        /// <summary>
        /// False is omitted, so only an outdated publication writes this flag.
        /// </summary>
        [JsonProperty("outdated", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsOutdated { get; set; }

        /// <summary>
        /// Always written, even for an unset DateTime, and converted to UTC ISO form.
        /// </summary>
        [JsonProperty("date")]
        [JsonConverter(typeof(IsoDateTimeUtcJsonConverter))]
        public DateTime Date { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        /// <summary>
        /// A null list is omitted; an empty list is written as an empty array.
        /// </summary>
        [JsonProperty("groups", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<PublicationGroupDto> Groups { get; set; }
    }

    public class PublicationGroupDto
    {
        /// <summary>
        /// WARNING: Do not rearrange these serialization constants because they affect the layout of information in stored documents.
        /// They are fixed order here to optimize for space rather than legibility.
        /// </summary>
        private const int SuperFixedSerializationOrder = -999;

        /// <summary>
        /// Same Order for both properties, so declaration order fixes the stored layout; keep id
        /// before downloads.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public string GroupId { get; set; }

        /// <summary>
        /// Nullable so an unknown count is omitted rather than reported as zero.
        /// </summary>
        [JsonProperty("downloads", NullValueHandling = NullValueHandling.Ignore, Order = SuperFixedSerializationOrder)]
        public int? DownloadCount { get; set; }
    }
}
