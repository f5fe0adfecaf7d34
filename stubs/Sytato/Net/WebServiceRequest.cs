// Stand-in for the maker's web library: an HTTP request to a web service (method, headers, content, settings), sent
// with HttpWebRequest; an error status is a response like any other, a transport failure a WebServiceException.
using System;
using System.IO;
using System.Net;
using System.Text;
using Sytato.Utility.Json;
using Sytato.Utility.Threading;

namespace Sytato.Utility.Net
{
	/// <summary>
	/// A request to a web service; set it up with the With... extension methods of <see cref="WebServiceRequestUtility"/>.
	/// </summary>
	public abstract class WebServiceRequest
	{
		/// <summary>
		/// Creates a GET request to the specified absolute http(s) URI.
		/// </summary>
		protected WebServiceRequest(Uri uri)
		{
			if (uri == null)
				throw new ArgumentNullException(nameof(uri));
			RequestUri = uri;
			Method = "GET";
		}

		/// <summary>
		/// The URI of the request.
		/// </summary>
		public Uri RequestUri { get; }

		/// <summary>
		/// The HTTP method of the request.
		/// </summary>
		public string Method { get; set; }

		/// <summary>
		/// The content of the request; null for none.
		/// </summary>
		public WebServiceContent Content { get; set; }

		/// <summary>
		/// True if the content is sent gzip-compressed.
		/// </summary>
		public bool CompressesContent { get; set; }

		/// <summary>
		/// The entity tag sent in the If-None-Match header; null for none.
		/// </summary>
		public string IfNoneMatch { get; set; }

		/// <summary>
		/// More headers sent with the request; null for none.
		/// </summary>
		public WebHeaderCollection AdditionalHeaders { get; set; }

		/// <summary>
		/// The settings of the request; null for none.
		/// </summary>
		public WebServiceRequestSettings Settings { get; set; }

		/// <summary>
		/// Sends the request and reads the whole response.
		/// </summary>
		/// <exception cref="WebServiceException">The request could not be sent or the response could not be read.</exception>
		/// <exception cref="OperationCanceledException">The work state was cancelled.</exception>
		protected WebServiceResponseData Send(IWorkState state)
		{
			if (!UriUtility.IsHttpUri(RequestUri))
				throw new WebServiceException("Not an http or https URI: " + RequestUri);
			ThrowIfCanceled(state);

			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(RequestUri);
			request.Method = Method;
			request.Accept = "application/json";
			request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
			if (AdditionalHeaders != null)
			{
				foreach (string name in AdditionalHeaders.AllKeys)
					request.Headers[name] = AdditionalHeaders[name];
			}
			if (IfNoneMatch != null)
				request.Headers[HttpRequestHeader.IfNoneMatch] = IfNoneMatch;
			if (Settings != null)
			{
				request.ConnectionGroupName = Settings.ConnectionGroupName;
				if (Settings.Credentials != null)
				{
					request.Credentials = Settings.Credentials;
					request.PreAuthenticate = true;
					// basic credentials go with the first request, without waiting for a challenge
					NetworkCredential basic = Settings.Credentials.GetCredential(RequestUri, "Basic");
					if (basic != null)
						request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(basic.UserName + ":" + basic.Password));
				}
			}

			try
			{
				if (Content != null)
				{
					byte[] data = Content.Data;
					long length = Content.Length;
					if (CompressesContent)
					{
						byte[] plain = new byte[length];
						Array.Copy(data, plain, length);
						data = JsonUtility.Compress(plain);
						length = data.Length;
						request.Headers[HttpRequestHeader.ContentEncoding] = "gzip";
					}
					request.ContentType = Content.ContentType;
					request.ContentLength = length;
					using (Stream stream = request.GetRequestStream())
						stream.Write(data, 0, (int) length);
				}
				else if (Method != "GET" && Method != "HEAD")
				{
					request.ContentLength = 0;
				}

				HttpWebResponse response;
				try
				{
					response = (HttpWebResponse) request.GetResponse();
				}
				catch (WebException ex) when (ex.Response is HttpWebResponse)
				{
					response = (HttpWebResponse) ex.Response;
				}

				using (response)
				using (Stream stream = response.GetResponseStream())
				using (MemoryStream body = new MemoryStream())
				{
					stream?.CopyTo(body);
					ThrowIfCanceled(state);
					return new WebServiceResponseData(response.StatusCode, response.Headers, body.ToArray(), GetEncoding(response.CharacterSet));
				}
			}
			catch (WebException ex)
			{
				throw new WebServiceException(Method + " " + RequestUri + " failed: " + ex.Message, ex);
			}
			catch (IOException ex)
			{
				throw new WebServiceException(Method + " " + RequestUri + " failed: " + ex.Message, ex);
			}
		}

		private static void ThrowIfCanceled(IWorkState state)
		{
			if (state != null && state.Canceled)
				throw new OperationCanceledException();
		}

		private static Encoding GetEncoding(string characterSet)
		{
			try
			{
				return string.IsNullOrEmpty(characterSet) ? Encoding.UTF8 : Encoding.GetEncoding(characterSet);
			}
			catch (ArgumentException)
			{
				return Encoding.UTF8;
			}
		}
	}

	/// <summary>
	/// The status, headers and body of a web-service response.
	/// </summary>
	public sealed class WebServiceResponseData
	{
		public WebServiceResponseData(HttpStatusCode statusCode, WebHeaderCollection headers, byte[] body, Encoding encoding)
		{
			StatusCode = statusCode;
			Headers = headers;
			Body = body;
			Encoding = encoding;
		}

		/// <summary>
		/// The HTTP status.
		/// </summary>
		public HttpStatusCode StatusCode { get; }

		/// <summary>
		/// The response headers.
		/// </summary>
		public WebHeaderCollection Headers { get; }

		/// <summary>
		/// The body bytes (empty if none).
		/// </summary>
		public byte[] Body { get; }

		/// <summary>
		/// The encoding of the body text.
		/// </summary>
		public Encoding Encoding { get; }

		/// <summary>
		/// The body as text.
		/// </summary>
		public string BodyText => Encoding.GetString(Body);
	}
}
