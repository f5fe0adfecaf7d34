/*
 * Pairs a total count with a read-only list of documents; the list is omitted when null, while the
 * count is always written.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class ListDocumentsResultDto
    {
        [JsonProperty("totalCount", Order = -999)]
        public int TotalCount { get; set; }

        [JsonProperty("documents", NullValueHandling = NullValueHandling.Ignore, Order = -999)]
        public ReadOnlyCollection<DocumentDto> Documents { get; set; }
    }
}
