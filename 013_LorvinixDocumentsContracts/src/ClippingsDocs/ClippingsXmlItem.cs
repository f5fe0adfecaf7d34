using System.Collections.ObjectModel;

namespace Lorvinix.Documents.Contracts.ClippingsDocs
{
    /// <summary>
    /// Container for the revisions held in a clippings XML document; the parameterless constructor
    /// lets it be deserialized.
    /// </summary>
    public sealed class ClippingsXmlItem
    {
        /// <summary>
        /// Gets and sets the items to be stored within the clippings xml document.
        /// </summary>
        public ReadOnlyCollection<ClippingsItemRevisionData> Items {get; set; }

        /// <summary>
        /// Default initialize the clippings item so it may be deserailzied.
        /// </summary>
        public ClippingsXmlItem() { }
    }
}
