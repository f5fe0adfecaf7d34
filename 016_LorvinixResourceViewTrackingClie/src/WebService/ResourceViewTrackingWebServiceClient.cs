/*
 * Sends tracking data to a JSON web service. Submit builds a POST request to the "submit" path
 * relative to the base URI, with the TrackedSourcesDto serialized as its JSON body, and returns
 * the typed response.
 */
using Sytato.Utility.Json;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;
using Lorvinix.ResourceViewTracking.Contracts;
using System;

namespace Lorvinix.ResourceViewTracking.Client.WebService
{
	public sealed class ResourceViewTrackingWebServiceClient : JsonWebServiceClientBase
	{
		public sealed class SubmitResponse
		{
			public bool NoContent { get; set; }
		}

		public ResourceViewTrackingWebServiceClient(Uri baseUri, JsonWebServiceClientSettings settings)
			: base(baseUri, settings)
		{
		}

		public SubmitResponse Submit(TrackedSourcesDto trackedSources)
		{
			return CreateRequest<SubmitResponse>("submit")
				.WithPostMethod()
				.WithJsonContent(trackedSources)
				.GetResponse();
		}
	}
}
