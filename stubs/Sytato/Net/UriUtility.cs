// Stand-in for the maker's web library: builds a URI from a pattern with {name} placeholders and an object's properties.
using System;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Sytato.Utility.Net
{
	/// <summary>
	/// Helpers for URIs.
	/// </summary>
	public static class UriUtility
	{
		/// <summary>
		/// Creates a URI from a pattern: each {name} is replaced by the escaped value of the property of that name of
		/// <paramref name="parameters"/>, and the other properties with non-null values are added as query parameters.
		/// A placeholder whose value is null is left as it is.
		/// </summary>
		public static Uri FromPattern(string uriPattern, object parameters)
		{
			if (uriPattern == null)
				throw new ArgumentNullException(nameof(uriPattern));

			StringBuilder query = new StringBuilder();
			string uri = uriPattern;
			if (parameters != null)
			{
				foreach (PropertyInfo property in parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					string placeholder = "{" + property.Name + "}";
					string value = FormatValue(property.GetValue(parameters, null));
					int index = uri.IndexOf(placeholder, StringComparison.OrdinalIgnoreCase);
					if (index >= 0)
					{
						if (value != null)
							uri = uri.Substring(0, index) + Uri.EscapeDataString(value) + uri.Substring(index + placeholder.Length);
					}
					else if (value != null)
					{
						query.Append(query.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(property.Name)).Append('=').Append(Uri.EscapeDataString(value));
					}
				}
			}

			if (query.Length != 0)
			{
				if (uri.IndexOf('?') < 0)
					uri += "?";
				else if (!uri.EndsWith("?", StringComparison.Ordinal) && !uri.EndsWith("&", StringComparison.Ordinal))
					uri += "&";
				uri += query.ToString();
			}

			return new Uri(uri);
		}

		/// <summary>
		/// True if the URI is an absolute http or https URI (on Mono a root-relative path parses as an absolute file URI).
		/// </summary>
		public static bool IsHttpUri(Uri uri)
		{
			return uri != null && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		private static string FormatValue(object value)
		{
			if (value == null)
				return null;
			if (value is bool)
				return (bool) value ? "true" : "false";
			if (value is DateTime)
				return ((DateTime) value).ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", CultureInfo.InvariantCulture);
			if (value is DateTimeOffset)
				return ((DateTimeOffset) value).ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
			if (value is Enum)
				return value.ToString();
			IFormattable formattable = value as IFormattable;
			return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
		}
	}
}
