/*
 * Serializable filter range with a title, a list of reference strings and a user-defined flag.
 * Validate requires a non-null Title and rejects an empty References list, so having no references
 * must be stored as null, which NullValueHandling.Ignore then leaves out of the JSON.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.VisualFilters
{
    public sealed class VisualFilterRange : IHasEquivalence<VisualFilterRange>
    {
        public VisualFilterRange() { }

        [JsonProperty("title", NullValueHandling=NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("refs", NullValueHandling=NullValueHandling.Ignore)]
        public ReadOnlyCollection<string> References { get; set; }

        /// <summary>
        /// A false flag is omitted from the JSON under "user" and a missing one reads back as
        /// false.
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty("user", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsUserDefined { get; set; }

        public VisualFilterRange Clone()
        {
            return new VisualFilterRange(this);
        }

        public bool IsEquivalentTo(VisualFilterRange otherRange)
        {
            return otherRange != null &&
                otherRange.Title == this.Title &&
                otherRange.References.AreEqual(this.References) &&
                otherRange.IsUserDefined == this.IsUserDefined;
        }

        public void Validate()
        {
            if (Title == null)
            {
                throw new SyncItemException("Visual filter range title should not be null.");
            }
            // A null References passes; only a non-null list with Count 0 is rejected.
            if (References != null && References.Count == 0)
            {
                throw new SyncItemException("References should be null if empty");
            }
        }

        private VisualFilterRange(VisualFilterRange source)
        {
            Title = source.Title;
            // References is assigned, not copied, so the clone shares the source's collection
            // instance.
            References = source.References;
            IsUserDefined = source.IsUserDefined;
        }
    }
}
