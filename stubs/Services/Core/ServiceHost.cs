// Stand-in for the remote web services: an HttpListener on 127.0.0.1 that hands each request to the service whose
// prefix it starts with. Tests start it in their own process with ServiceHost.Start().
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Services
{
	/// <summary>
	/// Runs the stand-in services (those of <see cref="Program.CreateServices"/>) on 127.0.0.1.
	/// </summary>
	public sealed class ServiceHost : IDisposable
	{
		/// <summary>
		/// Starts the services on a free port.
		/// </summary>
		public static ServiceHost Start()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			return Start(port);
		}

		/// <summary>
		/// Starts the services on the specified port.
		/// </summary>
		public static ServiceHost Start(int port)
		{
			return Start(port, Program.CreateServices());
		}

		/// <summary>
		/// Starts the specified services on the specified port.
		/// </summary>
		public static ServiceHost Start(int port, IEnumerable<Service> services)
		{
			ServiceHost host = new ServiceHost(port, services);
			host.m_listener.Start();
			host.m_thread.Start();
			return host;
		}

		private ServiceHost(int port, IEnumerable<Service> services)
		{
			BaseUri = new Uri("http://127.0.0.1:" + port + "/");
			Services = services.ToList().AsReadOnly();
			m_listener = new HttpListener();
			m_listener.Prefixes.Add(BaseUri.AbsoluteUri);
			m_thread = new Thread(Run) { IsBackground = true, Name = "ServiceHost" };
		}

		/// <summary>
		/// http://127.0.0.1:PORT/
		/// </summary>
		public Uri BaseUri { get; }

		/// <summary>
		/// The services.
		/// </summary>
		public IReadOnlyList<Service> Services { get; }

		/// <summary>
		/// The base URI of the service with the specified prefix: http://127.0.0.1:PORT/PREFIX/
		/// </summary>
		public Uri GetServiceUri(string prefix)
		{
			return new Uri(BaseUri, prefix + "/");
		}

		/// <summary>
		/// Stops the services.
		/// </summary>
		public void Stop()
		{
			if (m_listener.IsListening)
			{
				m_listener.Stop();
				m_listener.Close();
				m_thread.Join(5000);
			}
		}

		public void Dispose()
		{
			Stop();
		}

		private void Run()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception) when (!m_listener.IsListening)
				{
					return;
				}
				catch (HttpListenerException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}

				try
				{
					Answer(context, Dispatch(context.Request));
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("ServiceHost: " + ex);
					try
					{
						context.Response.Abort();
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private ServiceResult Dispatch(HttpListenerRequest httpRequest)
		{
			string path = httpRequest.Url.AbsolutePath.TrimStart('/');
			Service service = Services
				.Where(x => path.Equals(x.Prefix, StringComparison.OrdinalIgnoreCase) || path.StartsWith(x.Prefix + "/", StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(x => x.Prefix.Length)
				.FirstOrDefault();
			if (service == null)
				return ServiceResult.Text(HttpStatusCode.NotFound, "No service at /" + path);

			ServiceRequest request = new ServiceRequest(httpRequest.HttpMethod, path.Substring(Math.Min(path.Length, service.Prefix.Length + 1)),
				ParseQuery(httpRequest.Url.Query), httpRequest.Headers, ReadBody(httpRequest), httpRequest.ContentType);
			try
			{
				return service.Handle(request) ?? ServiceResult.Text(HttpStatusCode.NotFound, "No route " + request.Method + " /" + path);
			}
			catch (BadRequestException ex)
			{
				return ServiceResult.Text(HttpStatusCode.BadRequest, ex.Message);
			}
			catch (Exception ex)
			{
				return ServiceResult.Text(HttpStatusCode.InternalServerError, ex.ToString());
			}
		}

		private static NameValueCollection ParseQuery(string query)
		{
			// parsed from the raw query, so that escapes decode the same way on every runtime
			NameValueCollection values = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
			foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = pair.IndexOf('=');
				string name = equals < 0 ? pair : pair.Substring(0, equals);
				string value = equals < 0 ? "" : pair.Substring(equals + 1);
				values.Add(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
			}
			return values;
		}

		private static byte[] ReadBody(HttpListenerRequest request)
		{
			if (!request.HasEntityBody)
				return new byte[0];
			using (MemoryStream body = new MemoryStream())
			{
				Stream input = request.InputStream;
				if (string.Equals(request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
					input = new GZipStream(input, CompressionMode.Decompress);
				input.CopyTo(body);
				return body.ToArray();
			}
		}

		private static void Answer(HttpListenerContext context, ServiceResult result)
		{
			HttpListenerResponse response = context.Response;
			response.StatusCode = (int) result.Status;
			foreach (KeyValuePair<string, string> header in result.Headers)
				response.Headers[header.Key] = header.Value;
			if (result.ContentType != null)
				response.ContentType = result.ContentType;
			response.ContentLength64 = result.Body.Length;
			if (result.Body.Length != 0)
				response.OutputStream.Write(result.Body, 0, result.Body.Length);
			response.Close();
		}

		readonly HttpListener m_listener;
		readonly Thread m_thread;
	}
}
