/*
 * Holds the results of one quiz over a passage list, keyed by a passage reference string, plus the
 * date it was taken. Validate checks the date, then the dictionary, then each entry's key and
 * value and each value's own Validate, stopping at the first failure. Clone copies every result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.PassageLists
{
    public sealed class PassageListQuizResults : IHasEquivalence<PassageListQuizResults>
    {
        public PassageListQuizResults()
        {
        }

        [JsonProperty("results", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyDictionary<string, PassageQuizResult> QuizResults { get; set; }

        [JsonProperty("date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? DateTaken { get; set; }

        public bool IsEquivalentTo(PassageListQuizResults other)
        {
            // Results match when both dictionaries agree entry by entry, keys by string equality
            // and values by IsEquivalentTo. Two null dates count as equal.
            return other != null &&
                DateTaken == other.DateTaken &&
                other.QuizResults.AreEqual(QuizResults, new GenericEqualityComparer<KeyValuePair<string, PassageQuizResult>>((x, y) => x.Key == y.Key && x.Value.IsEquivalentTo(y.Value)));
        }

        public PassageListQuizResults Clone()
        {
            return new PassageListQuizResults(this);
        }

        public void Validate()
        {
            if (!DateTaken.HasValue)
            {
                throw new SyncItemException("DateTaken must not be null");
            }
            if (QuizResults == null)
            {
                throw new SyncItemException("QuizResults must not be nulll");
            }
            QuizResults.ForEach(x =>
            {
                // An empty key is rejected as well as a null one.
                if (x.Key.IsNullOrEmpty())
                {
                    throw new SyncItemException("Passage quiz result data reference must not be null or empty");
                }
                if (x.Value == null)
                {
                    throw new SyncItemException("PassageQuizResult must not be null");
                }
                x.Value.Validate();
            });
        }

        private PassageListQuizResults(PassageListQuizResults source)
        {
            DateTaken = source.DateTaken;
            // Each result is cloned into a new read-only dictionary with the same keys, and a null
            // dictionary stays null.
            QuizResults = source.QuizResults == null ? null : source.QuizResults.ToDictionary(x => x.Key, x => x.Value.Clone()).AsReadOnly();
        }
    }
}
