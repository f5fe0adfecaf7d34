// 015: preferences set in one folder are written behind to its database and reach a second folder through the
// stand-in's sync routes (stand-in started first with: mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using System.IO;
using Lorvinix.Preferences;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.WebService;
using Sytato.Utility.Net;
using Sytato.Utility.Threading;

// Two preference managers over separate folders in a new temp directory act as a desktop and a
// laptop. The desktop sets Reader/FontSize to 14, flushes it, and syncs up under the name
// "desktop". The laptop then syncs down under "laptop" and reads the value from its own
// preferences. Both managers are disposed when the using block ends.
var uri = new Uri("http://127.0.0.1:8642/sync/preferences/");
// The Guid suffix keeps the folders of each run apart.
var root = Path.Combine(Path.GetTempPath(), "preferences-example-" + Guid.NewGuid().ToString("N"));
var desktopFolder = Directory.CreateDirectory(Path.Combine(root, "desktop")).FullName;
var laptopFolder = Directory.CreateDirectory(Path.Combine(root, "laptop")).FullName;
using (var desktop = new PreferencesManager(desktopFolder))
using (var laptop = new PreferencesManager(laptopFolder))
{
	desktop.Preferences.SelectPreferences("Reader").OpenPreference<int>("FontSize").SetValue(14);
	// Flush comes before the repository is created and the upload runs, so the value has already
	// been written to the desktop's store.
	desktop.Flush();
	var up = new SyncClient(desktop.CreateSyncClientRepository(), new JsonSyncService<PreferencesSyncItem>(uri, "desktop", new WebServiceRequestSettings())).Sync(SyncPurpose.Normal, WorkState.None);
	var down = new SyncClient(laptop.CreateSyncClientRepository(), new JsonSyncService<PreferencesSyncItem>(uri, "laptop", new WebServiceRequestSettings())).Sync(SyncPurpose.Normal, WorkState.None);
	Console.WriteLine("desktop set Reader/FontSize = 14 and uploaded {0}; the laptop downloaded {1} and reads {2}", up.UploadSuccessCount, down.DownloadSuccessCount, laptop.Preferences.SelectPreferences("Reader").OpenPreference<int>("FontSize").GetValue());
}
