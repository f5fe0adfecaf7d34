/*
 * Identifies a user by string id, which is omitted from the JSON when null.
 */
using Newtonsoft.Json;

namespace Lorvinix.DocumentSharing.Contracts
{
    public class UserDto
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string UserId { get; set; }
    }
}
