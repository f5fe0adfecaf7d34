/*
 * Models a resource list made of other resource lists, and converts it to and from a
 * ParametersDictionary. The parsing constructor accepts only keys beginning with "Provider" and
 * digits, plus the "" key, and loads each value as a nested list. ToParametersDictionary writes ""
 * as "Composite", followed by Provider0, Provider1 and so on in collection order. Cloning reuses
 * the same Providers collection instead of copying the nested lists.
 */
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourceLists
{
    public class CompositeResourceList : ResourceList
    {
        public CompositeResourceList() { }
        public CompositeResourceList(ParametersDictionary pd)
        {
            var validProviders = new List<ResourceList>();

            // Skip the "" key contained in all resource list strings.
            foreach (var s in pd.Where(x => x.Key != ""))
            {
                // Providers are added in the dictionary's enumeration order, and the digits in the
                // key are not used to position them. Any other key aborts the whole load with
                // FormatException.
                if (!Regex.IsMatch(s.Key, @"^Provider\d+")) throw new FormatException("Composite resource list contains unexpected key: \"" + s.Key + "\"");
                validProviders.Add(ResourceList.LoadFromParametersDictionary(new ParametersDictionary(s.Value)));
            }

            Providers = validProviders.AsReadOnly();
        }
    
        [JsonProperty("providers", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<ResourceList> Providers { get; set; }
    
        public override ResourceListKind Kind
        {
            get { return ResourceListKind.Composite; }
        }

        public CompositeResourceList Clone()
        {
            return (CompositeResourceList)CloneCore();
        }

        public override ParametersDictionary ToParametersDictionary()
        {
            var builder = new ParametersDictionaryBuilder();
            builder.Add("", "Composite");
            for (var i = 0; i < Providers.Count; i++)
            {
                var p = Providers[i];
                // Each provider is written as its own parameters string and nested as a value. The
                // parsing constructor reverses this by building a new ParametersDictionary from
                // that value. Two providers give the keys "", "Provider0" and "Provider1".
                builder.Add("Provider" + i, p.ToParametersDictionary().ToString());
            }

            return builder.ToParametersDictionary();
        }
        public override void Validate()
        {
            // A missing collection fails here, and each provider then runs its own checks, so an
            // invalid nested list throws from its own Validate.
            if (Providers == null) throw new SyncItemException("Missing required providers");
            Providers.ForEach(x => x.Validate());
        }

        protected override bool IsEquivalentToCore(ResourceList other)
        {
            var x = other as CompositeResourceList;
            // The provider collections are compared element by element using the ResourceList
            // equivalence comparer.
            return x != null && x.Providers.AreEqual(Providers, Equivalence.GetEqualityComparer<ResourceList>());
        }
        protected override ResourceList CloneCore()
        {
            return new CompositeResourceList(this);
        }

        private CompositeResourceList(CompositeResourceList source) : base(source)
        {
            Providers = source.Providers;
        }
    }
}
