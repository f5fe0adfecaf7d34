/*
 * Result of the applications list: the collection for OK, or a NotFound flag with no body.
 */
using Sytato.Utility.Json.Web;
using Lorvinix.DeviceServices.Models;

namespace Lorvinix.DeviceServices.Client.Response.Applications
{
	public sealed class GetApplications : AutoWebServiceResponse
	{
		public ApplicationCollectionDto OK { get; private set; }
		public bool NotFound { get; private set; }
	}
}
