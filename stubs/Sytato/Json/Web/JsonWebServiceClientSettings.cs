// Stand-in for the maker's web library: settings of a JSON web-service client.
using System;
using Sytato.Utility.Net;

namespace Sytato.Utility.Json.Web
{
	/// <summary>
	/// Settings of a <see cref="JsonWebServiceClientBase"/>.
	/// </summary>
	public class JsonWebServiceClientSettings
	{
		/// <summary>
		/// The settings of every request; null for none.
		/// </summary>
		public WebServiceRequestSettings RequestSettings { get; set; }

		/// <summary>
		/// Called for each request to create its settings when <see cref="RequestSettings"/> is null.
		/// </summary>
		public Func<WebServiceRequestSettings> RequestSettingsCreator { get; set; }

		/// <summary>
		/// The settings used to read the responses; null for the defaults.
		/// </summary>
		public JsonInputSettings JsonInputSettings { get; set; }
	}
}
