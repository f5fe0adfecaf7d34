/*
 * Serializable word list entry with lemma text and reference, display text, gloss, section, a
 * count and created and modified timestamps. Validate requires DisplayText, Gloss and Section to
 * be non-null and leaves both lemma fields optional; IsEquivalentTo compares all eight properties.
 */
using System;
using Newtonsoft.Json;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;

namespace Lorvinix.Documents.Contracts.WordLists
{
    public class WordListEntry : IHasEquivalence<WordListEntry>
    {
        public WordListEntry()
        {
        }

        [JsonProperty("lemmaText", NullValueHandling = NullValueHandling.Ignore)]
        public String LemmaText { get; set; }

        [JsonProperty("lemmaReference", NullValueHandling = NullValueHandling.Ignore)]
        public String LemmaReference { get; set; }

        [JsonProperty("displayText", NullValueHandling = NullValueHandling.Ignore)]
        public String DisplayText { get; set; }

        [JsonProperty("gloss", NullValueHandling = NullValueHandling.Ignore)]
        public String Gloss { get; set; }

        [JsonProperty("section", NullValueHandling = NullValueHandling.Ignore)]
        public String Section { get; set; }

        /// <summary>
        /// Count is a non-nullable Int32, so NullValueHandling.Ignore never applies and a zero
        /// count is still written.
        /// </summary>
        [JsonProperty("count", NullValueHandling = NullValueHandling.Ignore)]
        public Int32 Count { get; set; }

        [JsonProperty("mod", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset ModifiedDate { get; set; }

        [JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(IsoDateTimeOffsetJsonConverter))]
        public DateTimeOffset CreatedDate { get; set; }

        public void Validate()
        {
            // Only null is rejected; empty strings pass all three checks.
            if (DisplayText == null)
                throw new SyncItemException("Word list entry display text cannot be null.");

            if (Gloss == null)
                throw new SyncItemException("Word list entry gloss cannot be null.");

            if (Section == null)
                throw new SyncItemException("Word list entry section cannot be null.");
        }

        public bool IsEquivalentTo(WordListEntry other)
        {
            // String fields compare by value, and the DateTimeOffset comparisons match equal
            // instants even when the offsets differ.
            return other != null &&
                other.LemmaText == LemmaText &&
                other.LemmaReference == LemmaReference &&
                other.DisplayText == DisplayText &&
                other.Gloss == Gloss &&
                other.Section == Section &&
                other.Count == Count &&
                other.ModifiedDate == ModifiedDate &&
                other.CreatedDate == CreatedDate;
        }
    }
}
