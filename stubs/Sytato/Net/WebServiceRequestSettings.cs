// Stand-in for the maker's web library: settings handed to each web-service request.
using System.Net;

namespace Sytato.Utility.Net
{
	/// <summary>
	/// Settings for a web-service request.
	/// </summary>
	public class WebServiceRequestSettings
	{
		/// <summary>
		/// The connection group of the request; null for the default group.
		/// </summary>
		public string ConnectionGroupName { get; set; }

		/// <summary>
		/// The credentials of the request; null for none. Basic credentials are sent with the first request.
		/// </summary>
		public ICredentials Credentials { get; set; }
	}
}
