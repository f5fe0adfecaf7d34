/*
 * Registration operations with the same shape as the device group, but on registrations paths with
 * RegistrationDto bodies. Create and Edit POST the DTO as JSON written with JsonOutputSettings,
 * Delete uses DELETE, and the fetches send no method override.
 */
using System;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;
using Lorvinix.DeviceServices.Client.Response.Registrations;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Request
{
	public sealed class RegistrationRequest : RequestBase
	{
		public RegistrationRequest(Uri baseUri, DeviceServicesClientSettings settings)
			: base(baseUri, settings)
		{
		}

		public Create Create(RegistrationDto registrationDto)
		{
			// Create and GetForCurrentUser share the registrations path, so only the POST method
			// and the JSON body tell them apart.
			var request = CreateRequest<Create>("registrations").WithPostMethod().WithJsonContent(registrationDto, JsonOutputSettings);
			return request.GetResponse();
		}

		public Delete Delete(string registrationId)
		{
			var request = CreateRequest<Delete>("registrations/{registrationId}", new { registrationId }).WithDeleteMethod();
			return request.GetResponse();
		}

		public GetById GetById(string registrationId)
		{
			var request = CreateRequest<GetById>("registrations/{registrationId}", new { registrationId });
			return request.GetResponse();
		}

		public GetForCurrentUser GetForCurrentUser()
		{
			var request = CreateRequest<GetForCurrentUser>("registrations");
			return request.GetResponse();
		}

		public Edit Edit(string registrationId, RegistrationDto registrationDto)
		{
			// As with devices, an edit is POSTed to the edit sub-path and not to the
			// registration's own URI.
			var request = CreateRequest<Edit>("registrations/{registrationId}/edit", new { registrationId }).WithPostMethod().WithJsonContent(registrationDto, JsonOutputSettings);
			return request.GetResponse();
		}
	}
}
