/*
 * Shared plumbing for the request groups. It holds the base URI and the settings values copied at
 * construction, and turns a relative path or path pattern into an AutoWebServiceRequest carrying
 * the JSON input settings and request settings. Subclasses call CreateRequest, chain any method
 * and body, then call GetResponse.
 */
using System;
using Sytato.Utility;
using Sytato.Utility.Json;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;

namespace Lorvinix.DeviceServices.Client.Request
{
	public abstract class RequestBase
	{
		private readonly Uri m_baseUri;
		private readonly WebServiceRequestSettings m_requestSettings;
		private readonly Func<WebServiceRequestSettings> m_requestSettingsCreator;
		private readonly JsonInputSettings m_jsonInputSettings;
		private readonly JsonOutputSettings m_jsonOutputSettings;

		protected RequestBase(Uri baseUri, DeviceServicesClientSettings settings)
		{
			m_baseUri = baseUri;
			m_requestSettings = settings.RequestSettings;
			m_requestSettingsCreator = settings.RequestSettingsCreator;
			m_jsonInputSettings = settings.JsonInputSettings;
			m_jsonOutputSettings = settings.JsonOutputSettings;
		}

		protected AutoWebServiceRequest<TResponse> CreateRequest<TResponse>(string relativeUri)
		{
			// This is plain string concatenation, so the base URI must end with a slash: a base
			// ending in /v1/ plus devices gives /v1/devices, while one ending in /v1 gives
			// /v1devices.
			return DoCreateRequest<TResponse>(new Uri(m_baseUri + relativeUri));
		}

		protected AutoWebServiceRequest<TResponse> CreateRequest<TResponse>(string relativeUriPattern, object uriParameters)
		{
			// The placeholders in braces match the property names of the anonymous objects the
			// subclasses pass in.
			return DoCreateRequest<TResponse>(UriUtility.FromPattern(m_baseUri + relativeUriPattern, uriParameters));
		}

		protected AutoWebServiceRequest<TResponse> DoCreateRequest<TResponse>(Uri uri)
		{
			// A fixed settings object takes precedence; otherwise the creator is called once per
			// request. When neither is set, null is passed on.
			WebServiceRequestSettings requestSettings = m_requestSettings ?? (m_requestSettingsCreator == null ? null : m_requestSettingsCreator());
			return new AutoWebServiceRequest<TResponse>(uri) { JsonInputSettings = m_jsonInputSettings }.WithSettings(requestSettings);
		}

		protected Uri BaseUri { get { return m_baseUri; } }
		protected WebServiceRequestSettings RequestSettings { get { return m_requestSettings; } }
		protected Func<WebServiceRequestSettings> RequestSettingsCreator { get { return m_requestSettingsCreator; } }
		protected JsonInputSettings JsonInputSettings { get { return m_jsonInputSettings; } }
		protected JsonOutputSettings JsonOutputSettings { get { return m_jsonOutputSettings; } }
	}
}
