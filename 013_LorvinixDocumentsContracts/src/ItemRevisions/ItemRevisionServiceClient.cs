/*
 * Generic JSON web service client that reads and creates item revisions, typed by the revision
 * data payload. Each call builds a request relative to the base URI, posts a JSON body, passes the
 * caller's work state through, and returns a typed response.
 */
namespace Lorvinix.Documents.Contracts.ItemRevisions
{
	using System;
	using Sytato.Utility.Json.Web;
	using Sytato.Utility.Net;
	using Sytato.Utility.Threading;

	public abstract class ItemRevisionServiceClient<TItemRevisionData> : JsonWebServiceClientBase
	{
		protected ItemRevisionServiceClient(Uri baseUri, JsonWebServiceClientSettings clientSettings)
			: base(baseUri, clientSettings)
		{
		}

		public GetItemRevisionsResponse GetItemRevisions(GetItemRevisionsRequest getItemRevisionsRequest, IWorkState state)
		{
			// The get request is sent as a POST to the items/get path so the request object
			// travels as a JSON body.
			return CreateRequest<GetItemRevisionsResponse>("items/get")
				.WithPostMethod()
				.WithJsonContent(getItemRevisionsRequest)
				.GetResponse(state);
		}

		public CreateItemRevisionsResponse CreateItemRevisions(CreateItemRevisionsRequest<TItemRevisionData> createItemRevisionsRequest, IWorkState state)
		{
			// Unlike the get call, creation compresses the posted JSON content.
			return CreateRequest<CreateItemRevisionsResponse>("items")
				.WithPostMethod()
				.WithContentCompression()
				.WithJsonContent(createItemRevisionsRequest)
				.GetResponse(state);
		}

		public sealed class GetItemRevisionsResponse
		{
			/// <summary>
			/// The result is typed by the same revision data type as the client.
			/// </summary>
			public GetItemRevisionsResult<TItemRevisionData> Ok { get; set; }
		}

		public sealed class CreateItemRevisionsResponse
		{
			public bool NoContent { get; set; }
		}
	}
}
