/*
 * Result of registration deletion: NoContent is a bare flag, while MethodNotAllowed, NotFound and
 * ServiceUnavailable each carry a DeviceError.
 */
using Sytato.Utility.Json.Web;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.Registrations
{
	public sealed class Delete : AutoWebServiceResponse
	{
		public bool NoContent { get; private set; }
		public DeviceError MethodNotAllowed { get; private set; }
		public DeviceError NotFound { get; private set; }
		public DeviceError ServiceUnavailable { get; private set; }
	}
}
