// Stand-in for the maker's web library: the fluent With... methods that set up a web-service request in place.
namespace Sytato.Utility.Net
{
	/// <summary>
	/// Fluent set-up of a <see cref="WebServiceRequest"/>; each method changes the request and returns it.
	/// </summary>
	public static class WebServiceRequestUtility
	{
		/// <summary>
		/// Uses the POST method.
		/// </summary>
		public static T WithPostMethod<T>(this T request) where T : WebServiceRequest
		{
			request.Method = "POST";
			return request;
		}

		/// <summary>
		/// Uses the PUT method.
		/// </summary>
		public static T WithPutMethod<T>(this T request) where T : WebServiceRequest
		{
			request.Method = "PUT";
			return request;
		}

		/// <summary>
		/// Uses the DELETE method.
		/// </summary>
		public static T WithDeleteMethod<T>(this T request) where T : WebServiceRequest
		{
			request.Method = "DELETE";
			return request;
		}

		/// <summary>
		/// Sends the specified content.
		/// </summary>
		public static T WithContent<T>(this T request, WebServiceContent content) where T : WebServiceRequest
		{
			request.Content = content;
			return request;
		}

		/// <summary>
		/// Sends the entity tag in an If-None-Match header; a null tag sends no header.
		/// </summary>
		public static T WithIfNoneMatch<T>(this T request, string eTag) where T : WebServiceRequest
		{
			request.IfNoneMatch = eTag;
			return request;
		}

		/// <summary>
		/// Uses the specified settings; null for none.
		/// </summary>
		public static T WithSettings<T>(this T request, WebServiceRequestSettings settings) where T : WebServiceRequest
		{
			request.Settings = settings;
			return request;
		}

		/// <summary>
		/// Sends the content gzip-compressed.
		/// </summary>
		public static T WithContentCompression<T>(this T request) where T : WebServiceRequest
		{
			return request.WithContentCompression(true);
		}

		/// <summary>
		/// Sends the content gzip-compressed, or not.
		/// </summary>
		public static T WithContentCompression<T>(this T request, bool compress) where T : WebServiceRequest
		{
			request.CompressesContent = compress;
			return request;
		}
	}
}
