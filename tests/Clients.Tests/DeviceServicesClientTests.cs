/*
 * Runs the device-services client against a service host started in-process. xUnit builds a fresh
 * instance for each test and calls Dispose afterwards, so each test gets its own host, seeded for
 * user 7 with two platforms and one application. Each test also gets a client aimed at the host's
 * "devices" URI. The main test takes devices and registrations through create, read, edit and
 * delete. Each call's outcome is read from the response property for the expected status, such as
 * Created, OK, BadRequest, NotFound or NoContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Client;
using Services;
using Services.Devices;
using Sytato.Utility.Net;
using Xunit;

namespace Clients.Tests
{
	public sealed class DeviceServicesClientTests : IDisposable
	{
		public DeviceServicesClientTests()
		{
			m_host = ServiceHost.Start();
			m_host.Services.OfType<DeviceService>().Single().Seed(new DeviceServicesSeed { UserId = 7, Platforms = new List<string> { "iOS", "Android" }, Applications = new List<string> { "Reader" } });
			m_client = new DeviceServicesClient(m_host.GetServiceUri("devices"), new DeviceServicesClientSettings());
		}

		public void Dispose()
		{
			m_host.Stop();
		}

		[Fact]
		public void DevicesAndRegistrationsAreCreatedReadEditedAndDeleted()
		{
			// Assert.Equal on sequences checks order too, so the platforms must come back as iOS
			// then Android.
			Assert.Equal(new[] { "iOS", "Android" }, m_client.Platforms.GetPlatforms().OK.Platforms);
			Assert.Equal(new[] { "Reader" }, m_client.Applications.GetApplications().OK.Applications);

			DeviceDto device = m_client.Devices.Create(new DeviceDto { HardwareId = "hw1", Name = "Phone", Kind = "iOS" }).Created;
			Assert.Equal(7, device.UserId);
			// Creating again with the same HardwareId does not make a second device: it answers OK
			// and carries the first device's Id.
			Assert.Equal(device.Id, m_client.Devices.Create(new DeviceDto { HardwareId = "hw1", Name = "Phone", Kind = "iOS" }).OK.Id);
			Assert.Equal("Unknown platform: Palm", m_client.Devices.Create(new DeviceDto { HardwareId = "hw2", Kind = "Palm" }).BadRequest.Message);
			// Id is nullable (see Id.Value below), and the device endpoints take the id as a
			// string.
			string deviceId = device.Id.ToString();
			Assert.Equal("Phone", m_client.Devices.GetById(deviceId).OK.Name);
			// No device was created with id 999, so the lookup reports NotFound.
			Assert.True(m_client.Devices.GetById("999").NotFound);
			Assert.Equal("Tablet", m_client.Devices.Edit(deviceId, new DeviceDto { Name = "Tablet", Kind = "Android" }).OK.Name);
			Assert.NotNull(m_client.Devices.Edit("999", new DeviceDto { Kind = "iOS" }).NotFound.Message);
			Assert.Equal("Tablet", m_client.Devices.GetForCurrentUser().OK.Devices.Single().Name);

			RegistrationDto registration = m_client.Registrations.Create(new RegistrationDto { DeviceId = device.Id.Value, Application = "Reader", NotificationToken = "t1" }).Created;
			// A registration whose device doesn't exist is refused as BadRequest rather than
			// NotFound, because the bad id is in the body.
			Assert.NotNull(m_client.Registrations.Create(new RegistrationDto { DeviceId = 999, Application = "Reader", NotificationToken = "t1" }).BadRequest);
			string registrationId = registration.Id.ToString();
			Assert.Equal("t2", m_client.Registrations.Edit(registrationId, new RegistrationDto { DeviceId = device.Id.Value, Application = "Reader", NotificationToken = "t2" }).OK.NotificationToken);
			// Switching the registration to "Mail", an application not in the seed, is refused.
			Assert.NotNull(m_client.Registrations.Edit(registrationId, new RegistrationDto { DeviceId = device.Id.Value, Application = "Mail", NotificationToken = "t2" }).BadRequest);
			Assert.Equal("t2", m_client.Registrations.GetById(registrationId).OK.NotificationToken);
			Assert.Equal("t2", m_client.AdminRegistrations.GetFullById(registrationId).OK.NotificationToken);
			// "x" is not a numeric id, so the admin lookup answers BadRequest.
			Assert.NotNull(m_client.AdminRegistrations.GetFullById("x").BadRequest);
			Assert.Equal(registration.Id, m_client.Registrations.GetForCurrentUser().OK.Registrations.Single().Id);
			Assert.True(m_client.Registrations.Delete(registrationId).NoContent);
			// The first delete removed the registration, so the second one finds nothing.
			Assert.NotNull(m_client.Registrations.Delete(registrationId).NotFound);

			// a device goes with its registrations
			m_client.Registrations.Create(new RegistrationDto { DeviceId = device.Id.Value, Application = "Reader", NotificationToken = "t3" });
			Assert.True(m_client.Devices.Delete(deviceId).NoContent);
			// The t3 registration is never deleted directly, so an empty list here can only come
			// from deleting its device.
			Assert.Empty(m_client.Registrations.GetForCurrentUser().OK.Registrations);
			Assert.NotNull(m_client.Devices.Delete(deviceId).NotFound);
		}

		[Fact]
		public void ClientRejectsBothRequestSettingsAndTheirCreator()
		{
			// Setting both RequestSettings and RequestSettingsCreator makes the constructor throw,
			// so this client is built apart from the fixture's default-settings client.
			DeviceServicesClientSettings settings = new DeviceServicesClientSettings { RequestSettings = new WebServiceRequestSettings(), RequestSettingsCreator = () => new WebServiceRequestSettings() };

			Assert.Throws<ArgumentException>(() => new DeviceServicesClient(m_host.GetServiceUri("devices"), settings));
		}

		readonly ServiceHost m_host;
		readonly DeviceServicesClient m_client;
	}
}
