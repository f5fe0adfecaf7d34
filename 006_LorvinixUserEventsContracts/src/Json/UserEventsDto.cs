using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.UserEvents.Contracts.Json
{
    /// <summary>
    /// A user events DTO.
    /// </summary>
    public sealed class UserEventsDto
    {
        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        [ JsonProperty( "events" ) ]
        [ JsonConverter( typeof( ReadOnlyDictionaryJsonConverter ) ) ]        
        public ReadOnlyDictionary< string, UserEventValueDto > Events { get; set; }
    }
}
