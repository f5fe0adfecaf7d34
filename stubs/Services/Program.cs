// Stand-in for the remote web services: starts them all on 127.0.0.1 at the port given on the command line.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Services
{
	/// <summary>
	/// The stand-in services program: <c>mono Services.exe PORT</c>; each service answers under
	/// http://127.0.0.1:PORT/PREFIX/ until the program is stopped (Ctrl+C).
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Creates the services, each with fresh, empty data. To add a service, write a class derived from
		/// <see cref="Service"/> in a file of its own and add it to this list.
		/// </summary>
		public static IEnumerable<Service> CreateServices()
		{
			// the account services answer their users' devices and registrations from the device services
			Devices.DeviceService deviceService = new Devices.DeviceService();
			return new Service[]
			{
				new Accounts.AccountService(deviceService),
				new Community.CommunityService(),
				new UserEvents.UserEventService(),
				new Sync.SyncService(),
				new Tracking.ResourceViewTrackingService(),
				new ReadingPlans.ReadingPlansService(),
				deviceService,
				new DocumentSharing.DocumentSharingService(),
				new Documents.ItemRevisionService("documents/notes", System.Net.HttpStatusCode.OK),
				new Documents.ItemRevisionService("documents/clippings", System.Net.HttpStatusCode.NoContent),
				new Documents.ItemRevisionService("documents/bibliography", System.Net.HttpStatusCode.NoContent),
			};
		}

		public static int Main(string[] args)
		{
			int port;
			if (args.Length != 1 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: mono Services.exe PORT");
				return 2;
			}

			ServiceHost host = ServiceHost.Start(port);
			foreach (Service service in host.Services)
				Console.WriteLine(new Uri(host.BaseUri, service.Prefix + "/"));
			Console.WriteLine("Listening; Ctrl+C stops.");

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			stop.WaitOne();
			host.Stop();
			return 0;
		}
	}
}
