/*
 * Error detail for a failed clippings submit, listing missing clippings item revisions under the
 * JSON key "missing", which is omitted when null.
 */
namespace Lorvinix.Documents.Contracts.ClippingsDocs
{
	using System.Collections.ObjectModel;

	using Newtonsoft.Json;

	public sealed class ClippingsSubmitErrorDetails
	{
		public const string ErrorCode = "clippingsSubmitError";

		[JsonProperty( PropertyName = "missing", NullValueHandling = NullValueHandling.Ignore )]
		public ReadOnlyCollection<ClippingsItemRevisionId> MissingClippingsItemRevisions { get; set; }
	}
}
