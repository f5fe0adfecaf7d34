/*
 * Calls the sync web service over HTTP: server info is requested without a path, while item
 * uploads go to "up" and fetches go to "down" as POSTs with JSON bodies. The JSON output settings
 * and the compression choice are copied from the settings in the constructor and applied to both
 * POSTs. Each response class has one property per outcome: a result in OK, a message in
 * BadRequest, or a ServiceUnavailable flag.
 */
using System;
using Sytato.Utility.Json;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;

namespace Lorvinix.Sync.WebService
{
	internal sealed class JsonSyncClient : JsonWebServiceClientBase
	{
		private readonly JsonOutputSettings m_jsonOutputSettings;
		private readonly bool m_compressesRequestContent;

		public JsonSyncClient(Uri baseUri, JsonSyncClientSettings settings) : base(baseUri, settings)
		{
			m_jsonOutputSettings = settings.JsonOutputSettings;
			m_compressesRequestContent = settings.CompressesRequestContent;
		}

		public GetServerInfoResponse GetServerInfo()
		{
			AutoWebServiceRequest<GetServerInfoResponse> request = CreateRequest<GetServerInfoResponse>();
			return request.GetResponse();
		}

		public SubmitItemsResponse SubmitItems(SyncSubmitItemsRequest request)
		{
			AutoWebServiceRequest<SubmitItemsResponse> webServiceRequest = base.CreateRequest<SubmitItemsResponse>("up");
			webServiceRequest.WithPostMethod();
			// The same flag governs both POST calls, so enabling compression affects uploads and
			// fetches together.
			webServiceRequest.WithContentCompression(this.m_compressesRequestContent);
			webServiceRequest.WithJsonContent<SyncSubmitItemsRequest>(request, this.m_jsonOutputSettings);
			return webServiceRequest.GetResponse();
		}

		public GetLatestItemsResponse GetLatestItems(SyncGetLatestItemsRequest request)
		{
			AutoWebServiceRequest<GetLatestItemsResponse> webServiceRequest = base.CreateRequest<GetLatestItemsResponse>("down");
			webServiceRequest.WithPostMethod();
			webServiceRequest.WithContentCompression(this.m_compressesRequestContent);
			webServiceRequest.WithJsonContent<SyncGetLatestItemsRequest>(request, this.m_jsonOutputSettings);
			return webServiceRequest.GetResponse();
		}

		/// <summary>
		/// Unlike the two POST responses, this one has no BadRequest outcome.
		/// </summary>
		public sealed class GetServerInfoResponse
		{
			public SyncServerInfoResponse OK { get; set; }
			public bool ServiceUnavailable { get; set; }
		}

		public sealed class SubmitItemsResponse
		{
			public SyncSubmitResult<SyncItem> OK { get; set; }
			public string BadRequest { get; set; }
			public bool ServiceUnavailable { get; set; }
		}

		public sealed class GetLatestItemsResponse
		{
			public SyncLatestItemsResult<SyncItem> OK { get; set; }
			public string BadRequest { get; set; }
			public bool ServiceUnavailable { get; set; }
		}
	}
}
