/*
 * Serializable reading plan range holding groups of reference strings, a title, a user-defined
 * flag and a custom name. Validate requires References and each inner group to be non-null and
 * non-empty; IsEquivalentTo compares all four properties, References group by group; Clone copies
 * the properties as they stand.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ReadingPlans
{
    public sealed class ReadingPlanRange : IHasEquivalence<ReadingPlanRange>
    {
        public ReadingPlanRange()
        {
        }

        [JsonProperty("references", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<ReadOnlyCollection<String>> References { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public String Title { get; set; }

        /// <summary>
        /// With DefaultValue false and DefaultValueHandling.Ignore, a false flag is left out of the
        /// JSON and a missing flag reads as false.
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty("isUserDefined", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Boolean IsUserDefined { get; set; }

        [JsonProperty("prebuiltCustomName", NullValueHandling = NullValueHandling.Ignore)]
        public String PrebuiltCustomName { get; set; }

        #region Methods

        public ReadingPlanRange Clone()
        {
            return new ReadingPlanRange(this);
        }

        public void Validate()
        {
            if (References == null)
                throw new SyncItemException("Reading plan range is missing references.");

            // The first null or empty inner group throws with the same message as a missing outer
            // list, so the message does not tell the two cases apart.
            References.ForEach(x =>
                {
                    if (x.IsNullOrEmpty())
                        throw new SyncItemException("Reading plan range is missing references.");
                });
        }

        public Boolean IsEquivalentTo(ReadingPlanRange other)
        {
            // The comparer built from EnumerableUtility.AreEqual compares each inner group by its
            // strings rather than by reference, so two separately built but matching collections
            // count as equivalent.
            return other != null &&
                other.References.AreEqual(References, ObjectUtility.CreateEqualityComparer<ReadOnlyCollection<String>>(EnumerableUtility.AreEqual<String>)) &&
                other.Title == Title &&
                other.IsUserDefined == IsUserDefined &&
                other.PrebuiltCustomName == PrebuiltCustomName;
        }

        #endregion

        #region Constructors

        private ReadingPlanRange(ReadingPlanRange source)
        {
            // References is assigned, not copied, so the clone and the source share the same
            // collection instance.
            this.References = source.References;
            this.Title = source.Title;
            this.IsUserDefined = source.IsUserDefined;
            this.PrebuiltCustomName = source.PrebuiltCustomName;
        }

        #endregion
    }
}
