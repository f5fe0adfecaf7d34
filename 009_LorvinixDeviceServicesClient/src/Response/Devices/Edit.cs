/*
 * Result of a device edit: the DeviceDto for OK, or a DeviceError for BadRequest,
 * MethodNotAllowed, NotFound or ServiceUnavailable.
 */
using Sytato.Utility.Json.Web;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.Devices
{
	public sealed class Edit : AutoWebServiceResponse
	{
		public DeviceError BadRequest { get; private set; }
		public DeviceError MethodNotAllowed { get; private set; }
		public DeviceError NotFound { get; private set; }
		public DeviceDto OK { get; private set; }
		public DeviceError ServiceUnavailable { get; private set; }
	}
}
