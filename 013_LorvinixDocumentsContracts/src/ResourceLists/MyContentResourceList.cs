/*
 * Defines a resource list of kind MyContent whose only own data is a display title. It converts to
 * and from a ParametersDictionary and counts as equivalent to another MyContent list with the same
 * title. Validate rejects a null title.
 */
using System.IO;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourceLists
{
    /// <summary>
    /// A resource list that contains all the "my content" resources (i.e. PDF's and EPUB's).
    /// </summary>
    public sealed class MyContentResourceList : ResourceList
    {
        public MyContentResourceList()
        {
        }

        /// <summary>
        /// Reads only the Title entry, and a dictionary without it throws InvalidDataException.
        /// </summary>
        public MyContentResourceList(ParametersDictionary pd)
        {
            string title;
            if (!pd.TryGetValue("Title", out title))
            {
                throw new InvalidDataException("Title not found while loading MyContentResourceList from ParametersDictionary");
            }
            this.Title = title;
        }

        public override ResourceListKind Kind
        {
            get { return ResourceListKind.MyContent; }
        }

        /// <summary>
        /// Display title of the resource list.
        /// </summary>
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        /// <summary>
        /// Hides the base Clone to return the derived type; the copy goes through CloneCore and the
        /// private constructor.
        /// </summary>
        public new MyContentResourceList Clone()
        {
            return (MyContentResourceList)this.CloneCore();
        }

        /// <summary>
        /// Writes an entry with an empty key holding MyContent, then the title, which the
        /// dictionary constructor reads back.
        /// </summary>
        public override ParametersDictionary ToParametersDictionary()
        {
            var pd = new ParametersDictionaryBuilder();
            pd.Add("", "MyContent");
            pd.Add("Title", this.Title);
            return pd.ToParametersDictionary();
        }

        public override void Validate()
        {
			// An empty title passes, because only null is rejected.
			if (this.Title == null)
			{
				throw new SyncItemException("MyContent resource list title cannot be null.");
			}
        }

        protected override bool IsEquivalentToCore(ResourceList other)
        {
            // Any other list type gives false.
            var myContentResourceList = other as MyContentResourceList;
            return myContentResourceList != null && myContentResourceList.Title == this.Title;
        }

        protected override ResourceList CloneCore()
        {
            return new MyContentResourceList(this);
        }

        private MyContentResourceList(MyContentResourceList source)
            : base(source)
        {
            this.Title = source.Title;
        }
    }
}
