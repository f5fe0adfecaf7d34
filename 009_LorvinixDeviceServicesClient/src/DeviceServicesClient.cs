/*
 * Entry point that builds one request group per resource area (admin registrations, applications,
 * devices, platforms, registrations). All the groups share the same base URI and settings object.
 * The shorter constructors fall back to the BaseUri read from Properties.Settings.Default.
 */
using System;
using Lorvinix.DeviceServices.Client.Request;
using Sytato.Utility.Net;
using Sytato.Utility.Json;

namespace Lorvinix.DeviceServices.Client
{
	public class DeviceServicesClient
	{
		public DeviceServicesClient()
			: this(Properties.Settings.Default.BaseUri, new DeviceServicesClientSettings())
		{
		}

		public DeviceServicesClient(DeviceServicesClientSettings settings)
			: this(Properties.Settings.Default.BaseUri, settings)
		{
		}

		public DeviceServicesClient(Uri baseUri, DeviceServicesClientSettings settings)
		{
			if (baseUri == null)
			{
				throw new ArgumentNullException("baseUri");
			}

			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			// The two request-settings sources must not both be set, because RequestBase uses the
			// fixed object first and a creator set beside it would never be called.
			if (settings.RequestSettings != null && settings.RequestSettingsCreator != null)
			{
				throw new ArgumentException("Only one of RequestSettings and RequestSettingsCreator may be set.", "settings");
			}

			// Each group copies the settings properties into its own fields when it is built, so
			// replacing a property on the settings object afterwards does not reach the groups.
			AdminRegistrations = new AdminRegistrationRequest(baseUri, settings);
			Applications = new ApplicationRequest(baseUri, settings);
			Devices = new DeviceRequest(baseUri, settings);
			Platforms = new PlatformRequest(baseUri, settings);
			Registrations = new RegistrationRequest(baseUri, settings);
		}

		public AdminRegistrationRequest AdminRegistrations { get; private set; }
		public ApplicationRequest Applications { get; private set; }
		public DeviceRequest Devices { get; private set; }
		public PlatformRequest Platforms { get; private set; }
		public RegistrationRequest Registrations { get; private set; }
	}
}
