/*
 * Result of the admin full lookup: a RegistrationDto for OK, DeviceError bodies for BadRequest and
 * MethodNotAllowed, and a bare flag for NotFound.
 */
using Sytato.Utility.Json.Web;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.AdminRegistration
{
	public class GetFullById
	{
		public RegistrationDto OK { get; private set; }
		public DeviceError BadRequest { get; private set; }
		public DeviceError MethodNotAllowed { get; private set; }
		public bool NotFound { get; private set; }
	}
}
