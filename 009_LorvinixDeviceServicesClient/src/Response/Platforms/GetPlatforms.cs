/*
 * Result of the platform list: the collection for OK, or a NotFound flag with no body.
 */
using Sytato.Utility.Json.Web;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.Platforms
{
	public sealed class GetPlatforms : AutoWebServiceResponse
	{
		public bool NotFound { get; private set; }
		public PlatformCollectionDto OK { get; private set; }
	}
}
