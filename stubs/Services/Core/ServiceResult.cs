// Stand-in for the remote web services: the answer of a service (status, headers, body).
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Sytato.Utility.Json;

namespace Services
{
	/// <summary>
	/// The answer of a stand-in service.
	/// </summary>
	public sealed class ServiceResult
	{
		private ServiceResult(HttpStatusCode status, byte[] body, string contentType)
		{
			Status = status;
			Body = body;
			ContentType = contentType;
			Headers = new Dictionary<string, string>();
		}

		/// <summary>
		/// A status without body.
		/// </summary>
		public static ServiceResult Empty(HttpStatusCode status)
		{
			return new ServiceResult(status, new byte[0], null);
		}

		/// <summary>
		/// A status with the value as JSON (written as the clients' JsonUtility writes).
		/// </summary>
		public static ServiceResult Json(HttpStatusCode status, object value, JsonOutputSettings settings = null)
		{
			return new ServiceResult(status, Encoding.UTF8.GetBytes(JsonUtility.ToJson(value, settings)), "application/json; charset=utf-8");
		}

		/// <summary>
		/// 200 with the value as JSON.
		/// </summary>
		public static ServiceResult Ok(object value)
		{
			return Json(HttpStatusCode.OK, value);
		}

		/// <summary>
		/// 201 with the value as JSON.
		/// </summary>
		public static ServiceResult Created(object value)
		{
			return Json(HttpStatusCode.Created, value);
		}

		/// <summary>
		/// 204.
		/// </summary>
		public static ServiceResult NoContent()
		{
			return Empty(HttpStatusCode.NoContent);
		}

		/// <summary>
		/// 404.
		/// </summary>
		public static ServiceResult NotFound()
		{
			return Empty(HttpStatusCode.NotFound);
		}

		/// <summary>
		/// A status with plain text.
		/// </summary>
		public static ServiceResult Text(HttpStatusCode status, string text)
		{
			return new ServiceResult(status, Encoding.UTF8.GetBytes(text ?? ""), "text/plain; charset=utf-8");
		}

		/// <summary>
		/// A status with the bytes as a body of the specified type.
		/// </summary>
		public static ServiceResult Bytes(HttpStatusCode status, string contentType, byte[] body)
		{
			return new ServiceResult(status, body, contentType);
		}

		/// <summary>
		/// An entity tag (quoted) of the value's JSON: the same value gives the same tag.
		/// </summary>
		public static string CreateETag(object value)
		{
			using (SHA1 sha1 = SHA1.Create())
				return "\"" + BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(JsonUtility.ToJson(value)))).Replace("-", "").Substring(0, 16).ToLowerInvariant() + "\"";
		}

		/// <summary>
		/// Adds a response header and returns this result.
		/// </summary>
		public ServiceResult WithHeader(string name, string value)
		{
			Headers[name] = value;
			return this;
		}

		/// <summary>
		/// The HTTP status.
		/// </summary>
		public HttpStatusCode Status { get; }

		/// <summary>
		/// The body; empty for none.
		/// </summary>
		public byte[] Body { get; }

		/// <summary>
		/// The Content-Type of the body; null for none.
		/// </summary>
		public string ContentType { get; }

		/// <summary>
		/// The response headers to send.
		/// </summary>
		public Dictionary<string, string> Headers { get; }
	}
}
