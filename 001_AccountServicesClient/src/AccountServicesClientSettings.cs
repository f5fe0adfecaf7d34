using System;
using Sytato.Utility.Json;
using Sytato.Utility.Net;

namespace AccountServices.Client
{
	/// <summary>
	/// Settings of an <see cref="AccountServicesClient"/>; any property may be null.
	/// </summary>
	public sealed class AccountServicesClientSettings
	{
		/// <summary>
		/// The settings of every request.
		/// </summary>
		public WebServiceRequestSettings RequestSettings { get; set; }

		/// <summary>
		/// Creates the settings of each request; only one of this and <see cref="RequestSettings"/> may be set.
		/// </summary>
		public Func<WebServiceRequestSettings> RequestSettingsCreator { get; set; }

		/// <summary>
		/// The settings used to read the responses.
		/// </summary>
		public JsonInputSettings JsonInputSettings { get; set; }

		/// <summary>
		/// The settings used to write the request bodies.
		/// </summary>
		public JsonOutputSettings JsonOutputSettings { get; set; }

		/// <summary>
		/// The storefront sent with the calls that create or change data; null for the configured one.
		/// </summary>
		public string Storefront { get; set; }
	}
}
