/*
 * Result of a registration edit: the RegistrationDto for OK and a DeviceError for BadRequest or
 * MethodNotAllowed. ServiceUnavailable here is only a flag.
 */
using Sytato.Utility.Json.Web;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.Registrations
{
	public sealed class Edit : AutoWebServiceResponse
	{
		public DeviceError BadRequest { get; private set; }
		public DeviceError MethodNotAllowed { get; private set; }
		public RegistrationDto OK { get; private set; }
		public bool ServiceUnavailable { get; private set; }
	}
}
