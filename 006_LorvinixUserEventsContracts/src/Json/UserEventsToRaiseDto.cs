using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Lorvinix.UserEvents.Contracts.Json
{
    /// <summary>
    /// A user events to raise DTO.
    /// </summary>
    public sealed class UserEventsToRaiseDto
    {
        /// <summary>
        /// Gets or sets the user ids.
        /// </summary>
        [ JsonProperty( "userIds" ) ]
        public ReadOnlyCollection< string > UserIds { get; set; }

        /// <summary>
        /// Gets or sets the event names.
        /// </summary>
        [ JsonProperty( "eventNames" ) ]
        public ReadOnlyCollection< string > EventNames { get; set; }
    }
}
