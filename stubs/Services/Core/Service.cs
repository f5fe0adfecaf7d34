// Stand-in for the remote web services: one service, answering the requests under its path prefix.
namespace Services
{
	/// <summary>
	/// A stand-in web service. The host passes it every request whose path starts with its <see cref="Prefix"/>, one
	/// request at a time, so a service keeps its data in plain fields.
	/// </summary>
	public abstract class Service
	{
		/// <summary>
		/// The first path segment(s) of the service's requests, without slashes at either end (e.g. "accounts").
		/// </summary>
		public abstract string Prefix { get; }

		/// <summary>
		/// Answers a request; <see cref="ServiceRequest.Path"/> is the path after the prefix. Return null for a path
		/// the service doesn't know (the host answers 404).
		/// </summary>
		public abstract ServiceResult Handle(ServiceRequest request);
	}
}
