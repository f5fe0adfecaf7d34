/*
 * Options handed to every request group: either one fixed RequestSettings object or a
 * RequestSettingsCreator called for each request, plus JSON read and write settings.
 */
using System;
using Sytato.Utility.Net;
using Sytato.Utility.Json;

namespace Lorvinix.DeviceServices.Client
{
	public class DeviceServicesClientSettings
	{
		public WebServiceRequestSettings RequestSettings { get; set; }
		public Func<WebServiceRequestSettings> RequestSettingsCreator { get; set; }
		public JsonInputSettings JsonInputSettings { get; set; }
		public JsonOutputSettings JsonOutputSettings { get; set; }
	}
}
