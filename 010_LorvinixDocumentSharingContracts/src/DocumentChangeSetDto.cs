using Sytato.Utility;
using Sytato.Utility.Json;
using Newtonsoft.Json;

namespace Lorvinix.DocumentSharing.Contracts
{
    /// <summary>
    /// A DTO used for tracking and replaying the modifications made to a <see cref="DocumentDto"/>.
    /// </summary>
    public class DocumentChangeSetDto
    {
        /// <summary>
        /// The ignore rule compares against default(Optional&lt;string&gt;), so an unset value is
        /// left out while an explicit null or empty title is still sent.
        /// </summary>
        [DefaultValueDefault(typeof(Optional<string>))]
        [JsonProperty("groupId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Optional<string> GroupId { get; set; }

        [DefaultValueDefault(typeof(Optional<string>))]
        [JsonProperty("title", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Optional<string> Title { get; set; }
    }
}
