/*
 * Result of device creation: the DeviceDto under Created or OK, or a DeviceError for BadRequest or
 * ServiceUnavailable.
 */
using Sytato.Utility.Json.Web;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.Devices
{
	public sealed class Create : AutoWebServiceResponse
	{
		public DeviceError BadRequest { get; private set; }
		public DeviceDto Created { get; private set; }
		public DeviceDto OK { get; private set; }
		public DeviceError ServiceUnavailable { get; private set; }
	}
}
