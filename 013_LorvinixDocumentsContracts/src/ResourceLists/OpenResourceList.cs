/*
 * Resource list of the Open kind, holding a required Title and an optional ResourceType. It is
 * read from a ParametersDictionary by the second constructor and written back by
 * ToParametersDictionary, as well as serialized to JSON. Validate only checks that Title is not
 * null, and equivalence compares Title and ResourceType once the other list is an
 * OpenResourceList.
 */
using System;
using System.IO;
using Sytato.Utility;
using Sytato.Utility.IfNotNull;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourceLists
{
    public sealed class OpenResourceList : ResourceList
    {
        public OpenResourceList()
        {
        }

        public OpenResourceList(Sytato.Utility.ParametersDictionary pd)
        {
            String title;
            // A missing Title key throws InvalidDataException, while a missing ResourceType is
            // allowed and falls back to whatever GetValueOrDefault returns.
            if (!pd.TryGetValue("Title", out title))
                throw new InvalidDataException("Title not found while loading OpenResourceList from ParametersDictionary");

            Title = title;

            ResourceType = pd.GetValueOrDefault("ResourceType");
        }

        public override ResourceListKind Kind
        {
            get { return ResourceListKind.Open; }
        }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public String Title { get; set; }

        [JsonProperty("resourceType", NullValueHandling=NullValueHandling.Ignore)]
        public String ResourceType { get; set; }

        public OpenResourceList Clone()
        {
            return (OpenResourceList)CloneCore();
        }

        public override Sytato.Utility.ParametersDictionary ToParametersDictionary()
        {
            var pd = new Sytato.Utility.ParametersDictionaryBuilder();
            // The kind is written under the empty key as "Open"; the constructor does not read
            // that entry back, so it is only for whoever reads the dictionary.
            pd.Add("", "Open");
            pd.Add("Title", Title);

            // Only the user document resource type is supported for open resources and
            // only user document resource lists are supported so do not add an isUserDocuments
            // flag because it is redundant.
            ResourceType.IfNotNull(x => pd.Add("ResourceType", x));
            // ResourceType is added only when non-null, which matches the constructor treating
            // that key as optional.
            return pd.ToParametersDictionary();
        }

        public override void Validate()
        {
            if (Title == null)
                throw new SyncItemException("MyContent resource list title cannot be null.");
        }

        protected override bool IsEquivalentToCore(ResourceList other)
        {
            var item = other as OpenResourceList;
            return item != null &&
                item.Title == this.Title &&
                item.ResourceType == this.ResourceType;
        }

        protected override ResourceList CloneCore()
        {
            return new OpenResourceList(this);
        }

        /// <summary>
        /// base(source) copies the ResourceList state before this type's two string fields are
        /// assigned.
        /// </summary>
        private OpenResourceList(OpenResourceList source)
            : base(source)
        {
            Title = source.Title;
            ResourceType = source.ResourceType;
        }
    }
}
