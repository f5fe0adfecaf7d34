/*
 * Result of registration creation: the RegistrationDto under Created or OK, or a DeviceError for
 * BadRequest.
 */
using Sytato.Utility.Json.Web;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.Registrations
{
	public sealed class Create : AutoWebServiceResponse
	{
		public DeviceError BadRequest { get; private set; }
		public RegistrationDto Created { get; private set; }
		public RegistrationDto OK { get; private set; }
	}
}
