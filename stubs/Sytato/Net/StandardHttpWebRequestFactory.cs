// Stand-in for the maker's network library: HTTP requests with the program's user agent and the user's cookies.
using System;
using System.Net;

namespace Sytato.Utility.Net
{
	/// <summary>
	/// Creates HTTP requests with a user agent and a cookie container.
	/// </summary>
	public class StandardHttpWebRequestFactory : IHttpWebRequestFactory
	{
		/// <summary>
		/// Creates the factory.
		/// </summary>
		public StandardHttpWebRequestFactory(string userAgent, CookieContainer cookieManager)
		{
			m_userAgent = userAgent;
			m_cookieManager = cookieManager;
		}

		public HttpWebRequest Create(Uri uri)
		{
			HttpWebRequest request = WebRequest.CreateHttp(uri);
			request.UserAgent = m_userAgent;
			request.CookieContainer = m_cookieManager;
			return request;
		}

		readonly string m_userAgent;
		readonly CookieContainer m_cookieManager;
	}
}
