/*
 * Fetches the platform list from the platforms path, takes no parameters, and returns a
 * GetPlatforms result.
 */
using System;
using Lorvinix.DeviceServices.Client.Response.Platforms;

namespace Lorvinix.DeviceServices.Client.Request
{
	public class PlatformRequest : RequestBase
	{
		public PlatformRequest(Uri baseUri, DeviceServicesClientSettings settings)
			: base(baseUri, settings)
		{
		}

		public GetPlatforms GetPlatforms()
		{
			var request = CreateRequest<GetPlatforms>("platforms");
			return request.GetResponse();
		}
	}
}
