// Stand-in for the maker's web library: a JSON web-service request whose response is mapped onto a response type by
// status name (a bool property is set, another type is read from the body, a string one gets the body text) and by
// header name (a string property named after a response header gets its value).
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Sytato.Utility.Net;
using Sytato.Utility.Threading;

namespace Sytato.Utility.Json.Web
{
	/// <summary>
	/// A request to a JSON web service whose response fills a <typeparamref name="TResponse"/>: the property named after
	/// the response status (case ignored) is set: true for a bool, the body text for a string, else the body read as
	/// JSON; string properties named after response headers get their values. A status without a property is a
	/// <see cref="WebServiceException"/>.
	/// </summary>
	public class AutoWebServiceRequest<TResponse> : WebServiceRequest
	{
		/// <summary>
		/// Creates a GET request to the specified URI.
		/// </summary>
		public AutoWebServiceRequest(Uri uri)
			: base(uri)
		{
		}

		/// <summary>
		/// The settings used to read the response body; null for the defaults.
		/// </summary>
		public JsonInputSettings JsonInputSettings { get; set; }

		/// <summary>
		/// Sends the value as JSON content.
		/// </summary>
		public AutoWebServiceRequest<TResponse> WithJsonContent<TValue>(TValue value)
		{
			return WithJsonContent(value, null);
		}

		/// <summary>
		/// Sends the value as JSON content written with the specified settings.
		/// </summary>
		public AutoWebServiceRequest<TResponse> WithJsonContent<TValue>(TValue value, JsonOutputSettings settings)
		{
			byte[] data = new UTF8Encoding(false).GetBytes(JsonUtility.ToJson(value, settings));
			Content = WebServiceContent.Create("application/json; charset=utf-8", data, data.Length);
			return this;
		}

		/// <summary>
		/// Sends the request and returns the response.
		/// </summary>
		/// <exception cref="WebServiceException">The request failed, or the response has a status that
		/// <typeparamref name="TResponse"/> does not handle.</exception>
		public TResponse GetResponse()
		{
			return GetResponse(null);
		}

		/// <summary>
		/// Sends the request and returns the response; the work state (may be null) can cancel it.
		/// </summary>
		/// <exception cref="WebServiceException">The request failed, or the response has a status that
		/// <typeparamref name="TResponse"/> does not handle.</exception>
		/// <exception cref="OperationCanceledException">The work state was cancelled.</exception>
		public TResponse GetResponse(IWorkState state)
		{
			WebServiceResponseData data = Send(state);

			PropertyInfo statusProperty = GetStatusProperty(data.StatusCode);
			if (statusProperty == null)
				throw new WebServiceException("{0} {1} returned {2} ({3}), which {4} does not handle.".FormatInvariant(Method, RequestUri, (int) data.StatusCode, data.StatusCode, typeof(TResponse).Name));

			TResponse response = (TResponse) Activator.CreateInstance(typeof(TResponse), true);
			SetValue(response, statusProperty, ReadStatusValue(statusProperty.PropertyType, data));

			foreach (string header in data.Headers.AllKeys)
			{
				PropertyInfo headerProperty = GetProperty(header);
				if (headerProperty != null && headerProperty != statusProperty && headerProperty.PropertyType == typeof(string))
					SetValue(response, headerProperty, data.Headers[header]);
			}

			return response;
		}

		private static PropertyInfo GetStatusProperty(HttpStatusCode statusCode)
		{
			return Enum.GetNames(typeof(HttpStatusCode))
				.Where(name => (HttpStatusCode) Enum.Parse(typeof(HttpStatusCode), name) == statusCode)
				.Select(GetProperty)
				.FirstOrDefault(property => property != null);
		}

		private static PropertyInfo GetProperty(string name)
		{
			return typeof(TResponse).GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.FirstOrDefault(property => string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase) && property.GetIndexParameters().Length == 0);
		}

		private object ReadStatusValue(Type type, WebServiceResponseData data)
		{
			if (type == typeof(bool))
				return true;
			string text = data.BodyText;
			if (type == typeof(string))
				return text;
			if (text.Trim().Length == 0)
				throw new WebServiceException("{0} {1} returned {2} without the body that {3} expects.".FormatInvariant(Method, RequestUri, (int) data.StatusCode, type.Name));
			try
			{
				return JsonUtility.FromJson(text, type, JsonInputSettings);
			}
			catch (Newtonsoft.Json.JsonException ex)
			{
				throw new WebServiceException("{0} {1} returned {2} with a body that is not a {3}: {4}".FormatInvariant(Method, RequestUri, (int) data.StatusCode, type.Name, ex.Message), ex);
			}
		}

		private static void SetValue(TResponse response, PropertyInfo property, object value)
		{
			// a private setter is only found through the declaring type
			PropertyInfo declared = property.DeclaringType.GetProperty(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			MethodInfo setter = declared?.GetSetMethod(true);
			if (setter == null)
				throw new WebServiceException("{0}.{1} cannot be set.".FormatInvariant(typeof(TResponse).Name, property.Name));
			setter.Invoke(response, new[] { value });
		}
	}
}
