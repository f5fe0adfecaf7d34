// Stand-in for the maker's network library: reading web responses, for the guide sections (011).
using System;
using System.IO;
using System.Net;
using Sytato.Utility.Logging;
using Sytato.Utility.Threading;

namespace Sytato.Utility.Net
{
	public static partial class HttpWebRequestUtility
	{
		/// <summary>
		/// The HTTP request of the URI from the factory.
		/// </summary>
		public static HttpWebRequest CreateHttpWebRequest(this IHttpWebRequestFactory factory, Uri uri)
		{
			return factory.Create(uri);
		}

		/// <summary>
		/// Gets the response of the request and reads its stream; default(T) (logged) when the request fails.
		/// </summary>
		public static T ReadResponseStream<T>(WebRequest request, Func<Stream, T> read)
		{
			return ReadResponse(() => request.GetResponse(), request.RequestUri, read);
		}

		/// <summary>
		/// Reads the stream of the response that the action waited for; default(T) (logged) when the request failed.
		/// </summary>
		public static T ReadResponseStream<T>(AsyncMethodAsyncAction<WebResponse> responseAction, Func<Stream, T> read)
		{
			return ReadResponse(() => responseAction.Result, null, read);
		}

		private static T ReadResponse<T>(Func<WebResponse> getResponse, Uri uri, Func<Stream, T> read)
		{
			try
			{
				using (WebResponse response = getResponse())
				using (Stream stream = response.GetResponseStream())
					return read(stream);
			}
			catch (WebException exception)
			{
				s_log.Warn("Request to '{0}' failed: {1}", uri, exception.Message);
				return default(T);
			}
			catch (IOException exception)
			{
				s_log.Warn("Reading the response of '{0}' failed: {1}", uri, exception.Message);
				return default(T);
			}
		}

		static readonly Logger s_log = LogManager.GetLogger("HttpWebRequestUtility");
	}
}
