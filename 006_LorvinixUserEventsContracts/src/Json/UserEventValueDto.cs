using System;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.UserEvents.Contracts.Json
{
    /// <summary>
    /// A user event value DTO.
    /// </summary>
    public sealed class UserEventValueDto
    {
        /// <summary>
        /// Gets or sets the revision.
        /// </summary>
        [ JsonProperty( "rev" ) ]
        [ JsonConverter( typeof( GuidLowerNoDashJsonConverter ) ) ]
        public Guid Revision { get; set; }
    }
}
