using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ReferenceRangePreferences
{
    /// <summary>
    /// Contract model for user defined reference ranges
    /// </summary>
    public class UserDefinedReferenceRange
    {
        /// <summary>
        /// The title of the user defined reference range
        /// </summary>
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        /// <summary>
        /// References found within user defined range
        /// </summary>
        [JsonProperty("references", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<string> References { get; set; }
    }
}
