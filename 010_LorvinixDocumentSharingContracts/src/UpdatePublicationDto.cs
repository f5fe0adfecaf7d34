/*
 * Carries a read-only list of group ids for a publication update; the "groupIds" key is omitted
 * when the list is null.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class UpdatePublicationDto
    {
        [JsonProperty("groupIds", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<string> GroupIds { get; set; }
    }
}
