using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ItemRevisions
{
    /// <summary>
    /// A hash of additional information related to a batch patch submission error.
    /// </summary>
    public class ItemRevisionSubmitErrorDetails
    {
        /// <summary>
        /// The error code for item revision submit error. Used as the Error Class in a <see cref="Sytato.Utility.Json.JsonRpcException"/>.
        /// </summary>
        public const string ErrorCode = "itemRevisionSubmitError";

        /// <summary>
        /// The list of item revisions for which we have a stale version of the item.
        /// </summary>
        [JsonProperty("missing", NullValueHandling = NullValueHandling.Ignore)]
        public ReadOnlyCollection<ItemRevisionId> MissingItemRevisions { get; set; }
    }
}
