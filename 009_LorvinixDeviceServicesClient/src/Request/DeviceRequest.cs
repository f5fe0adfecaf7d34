/*
 * Device operations built on RequestBase: list, fetch, create, edit and delete, each mapped to a
 * path under devices. Create and Edit switch the method to POST and send the DeviceDto as JSON
 * written with JsonOutputSettings. Delete switches the method to DELETE.
 */
using System;
using Sytato.Utility.Json.Web;
using Sytato.Utility.Net;
using Lorvinix.DeviceServices.Client.Response.Devices;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Request
{
	public sealed class DeviceRequest : RequestBase
	{
		public DeviceRequest(Uri baseUri, DeviceServicesClientSettings settings)
			: base(baseUri, settings)
		{
		}

		public Create Create(DeviceDto deviceDto)
		{
			var request = CreateRequest<Create>("devices").WithPostMethod().WithJsonContent(deviceDto, JsonOutputSettings);
			return request.GetResponse();
		}

		public Delete Delete(string deviceId)
		{
			// The same path as GetById, so only the DELETE method tells the two requests apart.
			var request = CreateRequest<Delete>("devices/{deviceId}", new { deviceId }).WithDeleteMethod();
			return request.GetResponse();
		}

		public GetById GetById(string deviceId)
		{
			var request = CreateRequest<GetById>("devices/{deviceId}", new { deviceId });
			return request.GetResponse();
		}

		public GetForCurrentUser GetForCurrentUser()
		{
			var request = CreateRequest<GetForCurrentUser>("devices");
			return request.GetResponse();
		}

		public Edit Edit(string deviceId, DeviceDto deviceDto)
		{
			// Edits are POSTed to a separate edit sub-path rather than to the device's own URI.
			var request = CreateRequest<Edit>("devices/{deviceId}/edit", new { deviceId }).WithPostMethod().WithJsonContent(deviceDto, JsonOutputSettings);
			return request.GetResponse();
		}
	}
}
