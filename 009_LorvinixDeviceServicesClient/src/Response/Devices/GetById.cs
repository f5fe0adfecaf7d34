/*
 * Result of a single device fetch: the DeviceDto for OK, a DeviceError for MethodNotAllowed, and
 * NotFound as a bare flag.
 */
using Sytato.Utility.Json.Web;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.Devices
{
	public sealed class GetById : AutoWebServiceResponse
	{
		public DeviceError MethodNotAllowed { get; private set; }
		public bool NotFound { get; private set; }
		public DeviceDto OK { get; private set; }
	}
}
