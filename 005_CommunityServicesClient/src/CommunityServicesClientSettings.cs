/*
 * Mutable holder for a client's web request settings (given directly or through a function that
 * creates them) and its JSON input and output settings.
 */
using System;
using Sytato.Utility;
using Sytato.Utility.Json;
using Sytato.Utility.Net;

namespace CommunityServices.Client {
	public sealed class CommunityServicesClientSettings {
		public WebServiceRequestSettings RequestSettings { get; set; }
		public Func<WebServiceRequestSettings> RequestSettingsCreator { get; set; }
		public JsonInputSettings JsonInputSettings { get; set; }
		public JsonOutputSettings JsonOutputSettings { get; set; }
	}
}
