// Stand-in for the maker's network library: makes the HTTP requests of a program.
using System;
using System.Net;

namespace Sytato.Utility.Net
{
	/// <summary>
	/// Creates HTTP requests.
	/// </summary>
	public interface IHttpWebRequestFactory
	{
		/// <summary>
		/// Creates a request for the URI.
		/// </summary>
		HttpWebRequest Create(Uri uri);
	}
}
