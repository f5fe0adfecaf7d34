using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.VisualFilters
{
    /// <summary>
    /// Represents a visual filter query.
    /// </summary>
    public sealed class VisualFilterQuery : IHasEquivalence<VisualFilterQuery>
    {
        /// <summary>
        /// Constructor for serialization purposes.
        /// </summary>
        public VisualFilterQuery()
        {
        }

        /// <summary>
        /// The text of the visual filter query.
        /// </summary>
        [JsonProperty("text", NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        /// <summary>
        /// The style of the visual filter query.
        /// </summary>
        [JsonProperty("style", NullValueHandling = NullValueHandling.Ignore)]
        public string Style { get; set; }

        /// <summary>
        /// Clones visual filter query.
        /// </summary>
        public VisualFilterQuery Clone()
        {
            return new VisualFilterQuery(this);
        }
        
        /// <summary>
        /// Implementation for the <see cref="IHasEquivalence{T}"/> interface for visual filter queries.
        /// </summary>
        /// <param name="otherQuery">A visual filter query to compare to this instance.</param>
        /// <returns>True if the queries are equivalent.</returns>
        public bool IsEquivalentTo(VisualFilterQuery otherQuery)
        {
            return otherQuery != null &&
                   otherQuery.Text == Text &&
                   otherQuery.Style == Style;
        }

        /// <summary>
        /// Validates the state of the visual filter query.
        /// </summary>
        /// <exception cref="SyncItemException">Thrown if the query is invalid.</exception>
        public void Validate()
        {
            // An empty Style or Text is rejected so that "absent" has a single JSON form, null,
            // which the serializer then omits.
            if (Style != null && Style == string.Empty)
            {
                throw new SyncItemException("Visual Filter Query Style must be null if empty.");
            }

            if (Text != null && Text == string.Empty)
            {
                throw new SyncItemException("Visual Filter Query Text must be null if empty.");
            }
        }

        /// <summary>
        /// Copy constructor for clone operations.
        /// </summary>
        /// <param name="source">The visual filter query to clone.</param>
        private VisualFilterQuery(VisualFilterQuery source)
        {
            Text = source.Text;
            Style = source.Style;
        }
    }
}
