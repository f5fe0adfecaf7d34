// Stand-in for the browser engine (Awesomium.Mono): the engine, which holds the settings and cookies and makes the
// views.
using System;
using System.Net;

namespace Awesomium.Mono
{
	/// <summary>
	/// The browser engine of the process.
	/// </summary>
	public static class WebCore
	{
		/// <summary>
		/// Sets the engine up with the settings.
		/// </summary>
		public static void Initialize(WebCoreConfig config, bool startImmediately)
		{
			s_config = config;
			s_cookies = new CookieContainer();
		}

		/// <summary>
		/// Shuts the engine down; the views it made stop working.
		/// </summary>
		public static void Shutdown()
		{
			s_config = null;
			s_cookies = null;
		}

		/// <summary>
		/// Sets a cookie (a Set-Cookie header value) for the URL; sent with later requests to it.
		/// </summary>
		public static void SetCookie(string url, string cookieString, bool isHttpOnly, bool forceSessionCookie)
		{
			s_cookies.SetCookies(new Uri(url), cookieString);
		}

		/// <summary>
		/// Makes an off-screen view of the size.
		/// </summary>
		public static WebView CreateWebView(int width, int height)
		{
			return new WebView(width, height);
		}

		internal static WebCoreConfig Config
		{
			get { return s_config; }
		}

		internal static CookieContainer Cookies
		{
			get { return s_cookies; }
		}

		static WebCoreConfig s_config;
		static CookieContainer s_cookies;
	}
}
