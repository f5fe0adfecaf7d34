/*
 * Fetches the application list from the applications path, with no parameters, method override or
 * body, and returns a GetApplications result.
 */
using System;
using Lorvinix.DeviceServices.Client.Response.Applications;

namespace Lorvinix.DeviceServices.Client.Request
{
	public class ApplicationRequest : RequestBase
	{
		public ApplicationRequest(Uri baseUri, DeviceServicesClientSettings settings)
			: base(baseUri, settings)
		{
		}

		public GetApplications GetApplications()
		{
			var request = CreateRequest<GetApplications>("applications");
			return request.GetResponse();
		}
	}
}
