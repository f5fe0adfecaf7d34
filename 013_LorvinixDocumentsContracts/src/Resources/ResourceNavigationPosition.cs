/*
 * JSON shape for a saved resource position. It holds a position, a milestone and milestone end, a
 * reference, and a headword with its language, uses short keys, and omits nulls.
 */
using Sytato.Utility;
using Sytato.Utility.Json;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.Resources
{
    public class ResourceNavigationPosition
    {
        [JsonProperty("pos", NullValueHandling = NullValueHandling.Ignore)]
        public string SavedResourcePosition { get; set; }

        [JsonProperty("ms", NullValueHandling = NullValueHandling.Ignore)]
        public string SavedResourceMilestone { get; set; }

        [JsonProperty("mse", NullValueHandling = NullValueHandling.Ignore)]
        public string SavedResourceMilestoneEnd { get; set; }

        [JsonProperty("ref", NullValueHandling = NullValueHandling.Ignore)]
        public string Reference { get; set; }

        [JsonProperty("hw", NullValueHandling = NullValueHandling.Ignore)]
        public string Headword { get; set; }

        /// <summary>
        /// HeadwordLanguage is a nullable LanguageName, so it is omitted only when it is null.
        /// </summary>
        [JsonProperty("lang", NullValueHandling = NullValueHandling.Ignore)]
        public LanguageName? HeadwordLanguage { get; set; }
    }
}
