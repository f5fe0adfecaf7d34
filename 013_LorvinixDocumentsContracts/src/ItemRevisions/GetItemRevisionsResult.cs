/*
 * Wraps a sequence of item revision records of any type under the JSON key "items". A null
 * sequence is omitted when the object is serialized.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ItemRevisions
{
    public sealed class GetItemRevisionsResult<TItemRevisionData>
    {
        [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<TItemRevisionData> Items { get; set; }
    }
}
