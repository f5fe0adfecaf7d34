/*
 * Describes one sort key for a word list: the entry property to sort on, and whether sorting is
 * descending or grouped. Both flags default to false and are left out of the JSON when false.
 * Validate requires a property name, and IsEquivalentTo compares all three values.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
using System.ComponentModel;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.WordLists
{
    public class WordListSortOrder : IHasEquivalence<WordListSortOrder>
    {
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string EntryPropertyName { get; set; }

        [JsonProperty("desc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        public bool IsDescending { get; set; }

        [JsonProperty("group", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        public bool IsGroupedBy { get; set; }

        public void Validate()
        {
            if (EntryPropertyName == null) throw new SyncItemException("Word list sort order property name cannot be null.");
        }

        public bool IsEquivalentTo(WordListSortOrder other)
        {
            // A null other is never equivalent, even to an instance holding only default values.
            return other != null &&
                   other.EntryPropertyName == EntryPropertyName &&
                   other.IsDescending == IsDescending &&
                   other.IsGroupedBy == IsGroupedBy;
        }
    }
}
