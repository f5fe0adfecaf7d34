/*
 * JSON request body for fetching notes items by id and revision. It carries client ids and the
 * revision ids to fetch, omits nulls, and leaves AllowPartial out when it is false.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Lorvinix.Sync.Server;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.NotesDocs
{
    public class GetNotesItemsRequest
    {
        [JsonProperty("clientIds", NullValueHandling = NullValueHandling.Ignore)]
        public SyncClientIds ClientIds { get; set; }

        [JsonProperty("items", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<NotesItemRevisionId> Items { get; set; }

        [DefaultValue(false), JsonProperty("allowPartial", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool AllowPartial { get; set; }
    }
}
