// Stand-in for the remote device services (009): the current user's devices and their notification registrations, the
// admin view of a registration, and the known platforms and applications, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Models;

namespace Services.Devices
{
	/// <summary>
	/// The device services under /devices/. Every request is the seed's user's; a device's Kind must be a known
	/// platform and a registration's Application a known application. Failures carry a <see cref="DeviceError"/>
	/// where the client reads one. The user, platforms and applications come from the seed file devices.json (a
	/// <see cref="DeviceServicesSeed"/>) or from <see cref="Seed"/>.
	/// </summary>
	public sealed class DeviceService : Service
	{
		public DeviceService()
		{
			DeviceServicesSeed seed = ServiceSeed.Load<DeviceServicesSeed>(Prefix);
			if (seed != null)
				Seed(seed);
		}

		public override string Prefix => "devices";

		/// <summary>
		/// Sets the user and adds the seed's platforms and applications.
		/// </summary>
		public void Seed(DeviceServicesSeed seed)
		{
			m_userId = seed.UserId;
			m_platforms.AddRange(seed.Platforms ?? new List<string>());
			m_applications.AddRange(seed.Applications ?? new List<string>());
		}

		public override ServiceResult Handle(ServiceRequest r)
		{
			if (r.Is("GET", "platforms"))
				return ServiceResult.Ok(new PlatformCollectionDto { Platforms = m_platforms });
			if (r.Is("GET", "applications"))
				return ServiceResult.Ok(new ApplicationCollectionDto { Applications = m_applications });
			return HandleDevices(r) ?? HandleRegistrations(r);
		}

		private ServiceResult HandleDevices(ServiceRequest r)
		{
			if (r.Is("GET", "devices"))
				return ServiceResult.Ok(new DeviceCollectionDto { Devices = m_devices.Values.ToList() });
			if (r.Is("POST", "devices"))
			{
				DeviceDto device = r.ReadJson<DeviceDto>();
				string error = device == null || string.IsNullOrEmpty(device.HardwareId) ? "A device needs a hardware id." : CheckKind(device);
				if (error != null)
					return Error(HttpStatusCode.BadRequest, error);
				// a device registered again keeps its id
				DeviceDto existing = m_devices.Values.FirstOrDefault(x => x.HardwareId == device.HardwareId);
				device.Id = existing?.Id ?? m_nextId++;
				device.UserId = m_userId;
				m_devices[device.Id.Value] = device;
				return existing != null ? ServiceResult.Ok(device) : ServiceResult.Created(device);
			}
			if (r.Is("GET", "devices/{deviceId}"))
			{
				DeviceDto device = FindDevice(r);
				return device == null ? ServiceResult.NotFound() : ServiceResult.Ok(device);
			}
			if (r.Is("POST", "devices/{deviceId}/edit"))
			{
				DeviceDto device = FindDevice(r);
				DeviceDto edit = r.ReadJson<DeviceDto>();
				if (device == null)
					return Error(HttpStatusCode.NotFound, "No device " + r.Args["deviceId"] + ".");
				string error = edit == null ? "No device." : CheckKind(edit);
				if (error != null)
					return Error(HttpStatusCode.BadRequest, error);
				device.Name = edit.Name;
				device.Kind = edit.Kind;
				device.HardwareId = edit.HardwareId ?? device.HardwareId;
				return ServiceResult.Ok(device);
			}
			if (r.Is("DELETE", "devices/{deviceId}"))
			{
				DeviceDto device = FindDevice(r);
				if (device == null)
					return Error(HttpStatusCode.NotFound, "No device " + r.Args["deviceId"] + ".");
				m_devices.Remove(device.Id.Value);
				foreach (RegistrationDto registration in m_registrations.Values.Where(x => x.DeviceId == device.Id).ToList())
					m_registrations.Remove(registration.Id.Value);
				return ServiceResult.NoContent();
			}
			return null;
		}

		private ServiceResult HandleRegistrations(ServiceRequest r)
		{
			if (r.Is("GET", "registrations"))
				return ServiceResult.Ok(new RegistrationCollectionDto { Registrations = m_registrations.Values.ToList() });
			if (r.Is("POST", "registrations"))
			{
				RegistrationDto registration = r.ReadJson<RegistrationDto>();
				string error = CheckRegistration(registration);
				if (error != null)
					return Error(HttpStatusCode.BadRequest, error);
				// one registration per application on a device: registering again replaces the token
				RegistrationDto existing = m_registrations.Values.FirstOrDefault(x => x.DeviceId == registration.DeviceId && x.Application == registration.Application);
				registration.Id = existing?.Id ?? m_nextId++;
				m_registrations[registration.Id.Value] = registration;
				return existing != null ? ServiceResult.Ok(registration) : ServiceResult.Created(registration);
			}
			if (r.Is("GET", "registrations/{registrationId}") || r.Is("GET", "admin/registrations/{registrationId}/full"))
			{
				if (r.IntArg("registrationId") == null)
					return Error(HttpStatusCode.BadRequest, "Not a registration id: " + r.Args["registrationId"]);
				RegistrationDto registration = FindRegistration(r);
				return registration == null ? ServiceResult.NotFound() : ServiceResult.Ok(registration);
			}
			if (r.Is("POST", "registrations/{registrationId}/edit"))
			{
				RegistrationDto registration = FindRegistration(r);
				RegistrationDto edit = r.ReadJson<RegistrationDto>();
				string error = registration == null ? "No registration " + r.Args["registrationId"] + "." : CheckRegistration(edit);
				if (error != null)
					return Error(HttpStatusCode.BadRequest, error);
				registration.DeviceId = edit.DeviceId;
				registration.Application = edit.Application;
				registration.NotificationToken = edit.NotificationToken;
				return ServiceResult.Ok(registration);
			}
			if (r.Is("DELETE", "registrations/{registrationId}"))
			{
				RegistrationDto registration = FindRegistration(r);
				if (registration == null)
					return Error(HttpStatusCode.NotFound, "No registration " + r.Args["registrationId"] + ".");
				m_registrations.Remove(registration.Id.Value);
				return ServiceResult.NoContent();
			}
			return null;
		}

		private string CheckKind(DeviceDto device)
		{
			return m_platforms.Contains(device.Kind) ? null : "Unknown platform: " + device.Kind;
		}

		private string CheckRegistration(RegistrationDto registration)
		{
			if (registration == null || string.IsNullOrEmpty(registration.NotificationToken))
				return "A registration needs a notification token.";
			if (!m_devices.ContainsKey(registration.DeviceId))
				return "No device " + registration.DeviceId + ".";
			return m_applications.Contains(registration.Application) ? null : "Unknown application: " + registration.Application;
		}

		private DeviceDto FindDevice(ServiceRequest r)
		{
			DeviceDto device;
			return r.IntArg("deviceId") != null && m_devices.TryGetValue(r.IntArg("deviceId").Value, out device) ? device : null;
		}

		private RegistrationDto FindRegistration(ServiceRequest r)
		{
			RegistrationDto registration;
			return r.IntArg("registrationId") != null && m_registrations.TryGetValue(r.IntArg("registrationId").Value, out registration) ? registration : null;
		}

		private static ServiceResult Error(HttpStatusCode status, string message)
		{
			return ServiceResult.Json(status, new DeviceError { Message = message, ExceptionType = status == HttpStatusCode.NotFound ? "KeyNotFoundException" : "ArgumentException" });
		}

		readonly Dictionary<int, DeviceDto> m_devices = new Dictionary<int, DeviceDto>();
		readonly Dictionary<int, RegistrationDto> m_registrations = new Dictionary<int, RegistrationDto>();
		readonly List<string> m_platforms = new List<string>();
		readonly List<string> m_applications = new List<string>();
		int? m_userId;
		int m_nextId = 1;
	}

	/// <summary>
	/// The content of the seed file devices.json.
	/// </summary>
	public sealed class DeviceServicesSeed
	{
		/// <summary>
		/// The id of the user whose devices these are.
		/// </summary>
		public int? UserId { get; set; }

		/// <summary>
		/// The platforms (device kinds) the service knows.
		/// </summary>
		public List<string> Platforms { get; set; }

		/// <summary>
		/// The applications that devices register for notifications.
		/// </summary>
		public List<string> Applications { get; set; }
	}
}
