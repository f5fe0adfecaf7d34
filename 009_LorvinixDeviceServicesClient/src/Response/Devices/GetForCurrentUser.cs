/*
 * Result of the current user's device list: the collection for OK, or a NotFound flag.
 */
using Sytato.Utility.Json.Web;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.Devices
{
	public sealed class GetForCurrentUser : AutoWebServiceResponse
	{
		public bool NotFound { get; private set; }
		public DeviceCollectionDto OK { get; private set; }
	}
}
