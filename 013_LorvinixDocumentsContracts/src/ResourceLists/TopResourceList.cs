/*
 * Describes a Top resource list by title, data type, result limit and optional resource type. It
 * converts to and from a ParametersDictionary: the dictionary constructor reads the keys that
 * ToParametersDictionary writes. It also has a JSON shape. Clone runs through CloneCore and the
 * private copy constructor, while Validate and IsEquivalentToCore check and compare the four
 * fields.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourceLists
{
    public sealed class TopResourceList : ResourceList
    {
        public TopResourceList()
        {
        }


        /// <summary>
        /// Title, DataType and ResultLimit are required, and a missing key throws
        /// InvalidDataException. The empty key that ToParametersDictionary writes is not read here.
        /// </summary>
        public TopResourceList(ParametersDictionary pd)
        {
            string title;
            if (!pd.TryGetValue("Title", out title))
            {
                throw new InvalidDataException("Title not found while loading TopResourceList from ParametersDictionary");
            }

            Title = title;

            string datatype;
            if (!pd.TryGetValue("DataType", out datatype))
            {
                throw new InvalidDataException("DataType not found while loading TopResourceList from ParametersDictionary");
            }

            DataType = datatype;

            string resultLimit;
            if (!pd.TryGetValue("ResultLimit", out resultLimit))
            {
                throw new InvalidDataException("ResultLimit not found while loading TopResourceList from ParametersDictionary");
            }

            // Parses with the current culture. Non-numeric text throws FormatException, and a
            // value outside int range throws OverflowException.
            ResultLimit = int.Parse(resultLimit);

            ResourceType = pd.GetValueOrDefault("ResourceType");
        }


        public override ResourceListKind Kind
        {
            get
            {
                return ResourceListKind.Top;
            }
        }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("dataType", NullValueHandling = NullValueHandling.Ignore)]
        public string DataType { get; set; }

        /// <summary>
        /// ResultLimit is a non-nullable int, so NullValueHandling never omits it and 0 is written.
        /// </summary>
        [JsonProperty("resultLimit", NullValueHandling = NullValueHandling.Ignore)]
        public int ResultLimit { get; set; }

        [JsonProperty("resourceType", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceType { get; set; }


        public TopResourceList Clone()
        {
            return (TopResourceList)CloneCore();
        }


        public override ParametersDictionary ToParametersDictionary()
        {
            var builder = new ParametersDictionaryBuilder();
            // Writes "Top" under the empty key before the fields. For example, ResultLimit 10 is
            // stored as the text "10".
            builder.Add("", "Top");
            builder.Add("Title", Title);
            builder.Add("DataType", DataType);
            // Invariant culture keeps the stored text independent of the current culture's number
            // format.
            builder.Add("ResultLimit", ResultLimit.ToString(CultureInfo.InvariantCulture));
            ResourceType.IfNotNull(x => builder.Add("ResourceType", x));
            return builder.ToParametersDictionary();
        }


        public override void Validate()
        {
            // Title may be empty but not null, whereas DataType must be non-empty. ResultLimit and
            // ResourceType are not checked.
            if (Title == null)
            {
                throw new SyncItemException("Top resource list title cannot be null.");
            }

            if (StringUtility.IsNullOrEmpty(DataType))
            {
                throw new SyncItemException("Top resource list data type cannot be null.");
            }
        }


        protected override bool IsEquivalentToCore(ResourceList other)
        {
            var otherTopResourceList = other as TopResourceList;

            // Compares the four fields with ==, ordinal for strings; an object that is not a
            // TopResourceList is never equivalent.
            return otherTopResourceList != null &&
                otherTopResourceList.Title == Title &&
                otherTopResourceList.DataType == DataType &&
                otherTopResourceList.ResultLimit == ResultLimit &&
                otherTopResourceList.ResourceType == ResourceType;
        }


        // This should return a copy of the item.  Call the copy constructor. This is to ensure that items are
        // passed by value and not accidentally modified.
        protected override ResourceList CloneCore()
        {
            return new TopResourceList(this);
        }


        private TopResourceList(TopResourceList source) : base(source)
        {
            // After the base copy constructor runs, copies the four fields. All are strings or an
            // int, so the copy shares no mutable state with the source.
            Title = source.Title;
            DataType = source.DataType;
            ResultLimit = source.ResultLimit;
            ResourceType = source.ResourceType;
        }
    }
}
