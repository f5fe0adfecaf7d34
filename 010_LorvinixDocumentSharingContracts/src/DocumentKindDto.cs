/*
 * Describes a document's kind by name and title, both omitted when null, and says whether that
 * kind allows publication and collaboration; those two flags are always written.
 */
using Newtonsoft.Json;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class DocumentKindDto
    {
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
        
        [JsonProperty("allowPublication")]
        public bool AllowPublication { get; set; }

        [JsonProperty("allowCollaboration")]
        public bool AllowCollaboration { get; set; }
    }
}
