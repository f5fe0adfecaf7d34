using System;
using System.Collections.Generic;
using Sytato.Utility;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourceLists
{
    /// <summary>
    /// A resource list that contains all resources.
    /// </summary>
    public sealed class AllResourceList : ResourceList
    {
        /// <summary>
        /// Initializes a new instance of <see cref="AllResourceList"/> for deserialization.
        /// </summary>
        public AllResourceList()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="AllResourceList"/>.
        /// </summary>
        /// <param name="pd">The serialized <see cref="AllResourceList"/>.</param>
        public AllResourceList(ParametersDictionary pd)
        {
            string title;
            // Title is required when loading; ResourceType is optional and stays null when absent.
            if (!pd.TryGetValue("Title", out title))
            {
                throw new System.IO.InvalidDataException("Title not found while loading AllResourceList from ParametersDictionary");
            }
            this.Title = title;

            string resourceType;
            pd.TryGetValue("ResourceType", out resourceType);
            this.ResourceType = resourceType;
        }

        /// <summary>
        /// The server-side resource list title.
        /// </summary>
        [JsonProperty(PropertyName = "title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        /// <summary>
        /// The resource type of this resource list.
        /// </summary>
        [JsonProperty(PropertyName = "resourceType", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceType { get; set; }

        /// <summary>
        /// Creates a deep clone of this resource list.
        /// </summary>
        /// <returns>A deep copy of this resource list.</returns>
        public AllResourceList Clone()
        {
            return (AllResourceList)CloneCore();
        }

        /// <summary>
        /// The kind of resource list this is.
        /// </summary>
        public override ResourceListKind Kind
        {
            get { return ResourceListKind.All; }
        }

        /// <summary>
        /// Serializes this resource list into a parameters dictionary that can be parsed by <see cref="AllResourceList(Sytato.Utility.ParametersDictionary)"/>.
        /// </summary>
        /// <returns>The serialized resource list.</returns>
        public override ParametersDictionary ToParametersDictionary()
        {
            var pdb = new ParametersDictionaryBuilder();

            // The empty key holds the "All" list kind marker.
            pdb.Add(String.Empty, "All");
            pdb.Add("Title", this.Title);
            
            // ResourceType is written only when set, matching the optional read in the dictionary
            // constructor.
            this.ResourceType.IfNotNull(x => pdb.Add("ResourceType", x));

            return pdb.ToParametersDictionary();
        }


        public override void Validate()
        {
            // Only Title is required; a null ResourceType is valid.
            if (this.Title == null)
            {
                throw new Sync.SyncItemException("All Resource List title must be set.");
            }
        }

        protected override bool IsEquivalentToCore(ResourceList other)
        {
            var otherAsAllResourceList = other as AllResourceList;

            // Equivalence needs the same type, Title and ResourceType, and uses ordinal string
            // equality.
            return otherAsAllResourceList != null &&
                   otherAsAllResourceList.Title == this.Title &&
                   otherAsAllResourceList.ResourceType == this.ResourceType;
        }

        protected override ResourceList CloneCore()
        {
            return new AllResourceList(this);
        }

        private AllResourceList(AllResourceList source)
            : base(source)
        {
            this.Title = source.Title;
            this.ResourceType = source.ResourceType;
        }

    }
}
