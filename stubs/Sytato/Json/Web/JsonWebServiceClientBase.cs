// Stand-in for the maker's web library: base of a JSON web-service client that creates requests under a base URI.
using System;
using Sytato.Utility.Net;

namespace Sytato.Utility.Json.Web
{
	/// <summary>
	/// Base of a client of a JSON web service.
	/// </summary>
	public abstract class JsonWebServiceClientBase
	{
		/// <summary>
		/// Creates a client of the web service at the specified base URI.
		/// </summary>
		protected JsonWebServiceClientBase(Uri baseUri, JsonWebServiceClientSettings settings)
		{
			if (baseUri == null)
				throw new ArgumentNullException(nameof(baseUri));
			m_baseUri = baseUri;
			m_settings = settings ?? new JsonWebServiceClientSettings();
		}

		/// <summary>
		/// Creates a request to the base URI.
		/// </summary>
		protected AutoWebServiceRequest<T> CreateRequest<T>()
		{
			return DoCreateRequest<T>(m_baseUri);
		}

		/// <summary>
		/// Creates a request to the path: relative to the base URI, root-relative to its authority, or absolute.
		/// </summary>
		protected AutoWebServiceRequest<T> CreateRequest<T>(string requestPath)
		{
			return CreateRequest<T>(requestPath, null);
		}

		/// <summary>
		/// Creates a request to the path pattern, filled from the parameters as by <see cref="UriUtility.FromPattern"/>.
		/// </summary>
		protected AutoWebServiceRequest<T> CreateRequest<T>(string requestPath, object requestParams)
		{
			return DoCreateRequest<T>(UriUtility.FromPattern(ResolvePath(requestPath), requestParams));
		}

		private string ResolvePath(string requestPath)
		{
			// on Mono "/x" parses as an absolute file: URI, so the scheme decides
			Uri absoluteUri;
			if (Uri.TryCreate(requestPath, UriKind.Absolute, out absoluteUri) && UriUtility.IsHttpUri(absoluteUri))
				return requestPath;
			if (requestPath.StartsWith("/", StringComparison.Ordinal))
				return m_baseUri.GetLeftPart(UriPartial.Authority) + requestPath;
			string baseUri = m_baseUri.AbsoluteUri;
			return (baseUri.EndsWith("/", StringComparison.Ordinal) ? baseUri : baseUri + "/") + requestPath;
		}

		private AutoWebServiceRequest<T> DoCreateRequest<T>(Uri uri)
		{
			WebServiceRequestSettings requestSettings = m_settings.RequestSettings ?? m_settings.RequestSettingsCreator?.Invoke();
			return new AutoWebServiceRequest<T>(uri) { JsonInputSettings = m_settings.JsonInputSettings }.WithSettings(requestSettings);
		}

		readonly Uri m_baseUri;
		readonly JsonWebServiceClientSettings m_settings;
	}
}
