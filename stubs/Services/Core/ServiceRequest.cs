// Stand-in for the remote web services: a request as a service sees it, with a simple route matcher.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using Sytato.Utility.Json;

namespace Services
{
	/// <summary>
	/// A request to a stand-in service.
	/// </summary>
	public sealed class ServiceRequest
	{
		public ServiceRequest(string method, string path, NameValueCollection query, NameValueCollection headers, byte[] body, string contentType)
		{
			Method = method;
			Path = path;
			Query = query;
			Headers = headers;
			Body = body;
			ContentType = contentType;
			m_segments = path.Length == 0 ? new string[0] : path.Split('/');
			Args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The HTTP method ("GET", "POST"...).
		/// </summary>
		public string Method { get; }

		/// <summary>
		/// The path after the service's prefix, without a leading slash, still escaped (e.g. "groups/5/memberships").
		/// </summary>
		public string Path { get; }

		/// <summary>
		/// The query parameters (unescaped).
		/// </summary>
		public NameValueCollection Query { get; }

		/// <summary>
		/// The request headers.
		/// </summary>
		public NameValueCollection Headers { get; }

		/// <summary>
		/// The body (gzip content encoding already undone); empty if none.
		/// </summary>
		public byte[] Body { get; }

		/// <summary>
		/// The Content-Type of the body; null if none.
		/// </summary>
		public string ContentType { get; }

		/// <summary>
		/// The body as UTF-8 text.
		/// </summary>
		public string BodyText => Encoding.UTF8.GetString(Body);

		/// <summary>
		/// The user name of the request's Basic Authorization header; null if it has none.
		/// </summary>
		public string UserName
		{
			get
			{
				string authorization = Headers["Authorization"];
				if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
					return null;
				string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
				int colon = credentials.IndexOf(':');
				return colon < 0 ? credentials : credentials.Substring(0, colon);
			}
		}

		/// <summary>
		/// The values of the {name} segments of the route last matched by <see cref="Is"/> (unescaped).
		/// </summary>
		public Dictionary<string, string> Args { get; }

		/// <summary>
		/// True if the request has the method and its path matches the pattern, segment by segment: "{name}" matches
		/// any segment and puts it in <see cref="Args"/>, other segments match ignoring case.
		/// </summary>
		public bool Is(string method, string pattern)
		{
			if (!string.Equals(Method, method, StringComparison.OrdinalIgnoreCase))
				return false;
			string[] parts = pattern.Length == 0 ? new string[0] : pattern.Split('/');
			if (parts.Length != m_segments.Length)
				return false;
			Dictionary<string, string> args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			for (int index = 0; index < parts.Length; index++)
			{
				string segment = Uri.UnescapeDataString(m_segments[index]);
				if (parts[index].StartsWith("{", StringComparison.Ordinal) && parts[index].EndsWith("}", StringComparison.Ordinal))
					args[parts[index].Substring(1, parts[index].Length - 2)] = segment;
				else if (!string.Equals(parts[index], segment, StringComparison.OrdinalIgnoreCase))
					return false;
			}
			Args.Clear();
			foreach (KeyValuePair<string, string> arg in args)
				Args[arg.Key] = arg.Value;
			return true;
		}

		/// <summary>
		/// The route argument as an int; null if it isn't one.
		/// </summary>
		public int? IntArg(string name)
		{
			int value;
			return int.TryParse(Args[name], out value) ? value : (int?) null;
		}

		/// <summary>
		/// The route argument as a Guid (any form); null if it isn't one.
		/// </summary>
		public Guid? GuidArg(string name)
		{
			Guid value;
			return Guid.TryParse(Args[name], out value) ? value : (Guid?) null;
		}

		/// <summary>
		/// The query parameter as an int; null if missing or not a number.
		/// </summary>
		public int? IntQuery(string name)
		{
			int value;
			return int.TryParse(Query[name], out value) ? value : (int?) null;
		}

		/// <summary>
		/// The body read as JSON (as the clients' JsonUtility reads); default if the body is empty. Throws
		/// <see cref="BadRequestException"/> if it can't be read.
		/// </summary>
		public T ReadJson<T>(JsonInputSettings settings = null)
		{
			if (Body.Length == 0)
				return default(T);
			try
			{
				return JsonUtility.FromJson<T>(BodyText, settings);
			}
			catch (Newtonsoft.Json.JsonException ex)
			{
				throw new BadRequestException("Body is not a " + typeof(T).Name + ": " + ex.Message);
			}
		}

		readonly string[] m_segments;
	}

	/// <summary>
	/// Thrown by a service to answer 400 with the message as text.
	/// </summary>
	public sealed class BadRequestException : Exception
	{
		public BadRequestException(string message)
			: base(message)
		{
		}
	}
}
