/*
 * Calls a JSON web service under a base URI at two relative paths: "events", read with an optional
 * entity tag, and "raise", posted with a JSON body. Each method builds its request through the
 * base class and returns a typed response whose properties stand for outcomes such as OK,
 * NotModified, NoContent and Unauthorized. JSON output settings captured by the constructor are
 * used only for the raise body.
 */
using JetBrains.Annotations;

using Sytato.Utility.Json;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;

using Lorvinix.UserEvents.Contracts.Json;

namespace Lorvinix.UserEvents.Client
{
	/// <summary>
	/// Client for the user event service.
	/// </summary>
	[PublicAPI]
	public sealed class UserEventServiceClient : JsonWebServiceClientBase
	{
		private readonly JsonOutputSettings m_jsonOutputSettings;

		public UserEventServiceClient([NotNull] System.Uri baseUri, [NotNull] UserEventServiceClientSettings settings)
			: base(baseUri, settings)
		{
			// Captured once, so assigning another value to the settings property later does not
			// affect this client.
			this.m_jsonOutputSettings = settings.JsonOutputSettings;
		}

		[PublicAPI]
		public GetEventsResponse GetEvents(string eTag = null)
		{
			var request = base.CreateRequest<GetEventsResponse>("events")
				.WithIfNoneMatch(eTag);

			return request.GetResponse();
		}

		[PublicAPI]
		public RaiseEventsResponse RaiseEvents([NotNull] UserEventsToRaiseDto userEventsToRaise)
		{
			var request = base.CreateRequest<RaiseEventsResponse>("raise")
				.WithPostMethod()
				.WithJsonContent(userEventsToRaise, m_jsonOutputSettings);

			return request.GetResponse();
		}

		[PublicAPI]
		public sealed class GetEventsResponse
		{
			[PublicAPI]
			[CanBeNull]
			public UserEventsDto OK { get; set; }

			[PublicAPI]
			public bool NotModified { get; set; }

			[PublicAPI]
			public bool Unauthorized { get; set; }

			[PublicAPI]
			[CanBeNull]
			public string ETag { get; set; }
		}

		[PublicAPI]
		public sealed class RaiseEventsResponse
		{
			[PublicAPI]
			public bool NoContent { get; set; }

			[PublicAPI]
			public bool Unauthorized { get; set; }
		}
	}
}
