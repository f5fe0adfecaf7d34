// Stand-in for the maker's web library: a web-service request that failed (transport error or unhandled status).
using System;

namespace Sytato.Utility.Net
{
	/// <summary>
	/// Thrown when a web-service request fails: the transport failed (see InnerException), or the response has a status
	/// that the response type does not handle.
	/// </summary>
	public class WebServiceException : Exception
	{
		public WebServiceException(string message)
			: base(message)
		{
		}

		public WebServiceException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
