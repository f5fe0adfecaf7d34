/*
 * Admin lookup that fetches the full registration record for one ID, with no method override or
 * body. The anonymous object's registrationId fills the path placeholder.
 */
using System;
using Lorvinix.DeviceServices.Client.Response.AdminRegistration;

namespace Lorvinix.DeviceServices.Client.Request
{
	public sealed class AdminRegistrationRequest : RequestBase
	{
		public AdminRegistrationRequest(Uri baseUri, DeviceServicesClientSettings settings)
			: base(baseUri, settings)
		{
		}

		public GetFullById GetFullById(string registrationId)
		{
			var request = CreateRequest<GetFullById>("admin/registrations/{registrationId}/full", new { registrationId });
			return request.GetResponse();
		}
	}
}
