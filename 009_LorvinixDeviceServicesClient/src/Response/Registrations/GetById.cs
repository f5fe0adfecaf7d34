/*
 * Result of a single registration fetch: the RegistrationDto for OK, a DeviceError for BadRequest
 * or MethodNotAllowed, and NotFound as a bare flag.
 */
using Sytato.Utility.Json.Web;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.Registrations
{
	public sealed class GetById : AutoWebServiceResponse
	{
		public DeviceError BadRequest { get; private set; }
		public DeviceError MethodNotAllowed { get; private set; }
		public bool NotFound { get; private set; }
		public RegistrationDto OK { get; private set; }
	}
}
