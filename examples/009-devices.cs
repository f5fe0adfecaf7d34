// 009: register a device and its notification registration through the device services client, against the stand-in
// services (started first with: SERVICES_SEED=examples/seed mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using AccountServices.Models.Devices;
using Lorvinix.DeviceServices.Client;

// Creates a device, then a notification registration tied to the device's Id, tries an edit and
// prints the message from its BadRequest result, and finally deletes the device. Each call returns
// a response whose member is named for a status (OK, Created, BadRequest, NoContent), and the
// example reads that member directly.
var client = new DeviceServicesClient(new Uri("http://127.0.0.1:8642/devices/"), new DeviceServicesClientSettings());
Console.WriteLine("platforms: {0}", string.Join(", ", client.Platforms.GetPlatforms().OK.Platforms));
var device = client.Devices.Create(new DeviceDto { HardwareId = "A1B2-C3D4", Name = "Kitchen tablet", Kind = "Android" }).Created;
// The registration uses the Id the service assigned in the device's Created response, so the
// device must be created first.
var registration = client.Registrations.Create(new RegistrationDto { DeviceId = device.Id.Value, Application = "BibleReader", NotificationToken = "tok-1" }).Created;
Console.WriteLine("device {0} ({1}) of user {2}, registration {3} for {4}", device.Id, device.Name, device.UserId, registration.Id, registration.Application);
// Edit takes the id as a string. The Kind here is "Palm", not the "Android" the device was created
// with.
var error = client.Devices.Edit(device.Id.ToString(), new DeviceDto { Name = "Kitchen tablet", Kind = "Palm" }).BadRequest;
Console.WriteLine("edit refused: {0}", error.Message);
var deleted = client.Devices.Delete(device.Id.ToString()).NoContent;
// The count is taken after the delete, so it shows the registrations the service still holds for
// the current user.
Console.WriteLine("deleted: {0}; registrations left: {1}", deleted, client.Registrations.GetForCurrentUser().OK.Registrations.Count());
