/*
 * Adds the JSON output settings that UserEventServiceClient uses to serialize raised events.
 */
using JetBrains.Annotations;

using Sytato.Utility.Json;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;

namespace Lorvinix.UserEvents.Client
{
	public sealed class UserEventServiceClientSettings : JsonWebServiceClientSettings
	{
		public JsonOutputSettings JsonOutputSettings { get; set; }
	}
}
