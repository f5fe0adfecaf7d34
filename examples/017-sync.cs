// 017: two clients sync preferences items through the stand-in's sync routes, served by 017's own SyncServer
// (stand-in started first with: mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using Lorvinix.Preferences;
using Lorvinix.Sync.Client;
using Lorvinix.Sync.Client.InMemory;
using Lorvinix.Sync.WebService;
using Sytato.Utility.Net;
using Sytato.Utility.Threading;

// Two in-memory repositories, each with its own SyncClient named "laptop" and "phone", share one
// sync route. An item set on the laptop is uploaded by the laptop's sync and downloaded by the
// phone's. Then the phone edits the same id and the order is reversed. Each round uploads before
// the other side syncs, so the download has the new value to fetch.
var uri = new Uri("http://127.0.0.1:8642/sync/preferences/");
var laptop = new InMemorySyncClientRepository<PreferencesSyncItem>(null);
var phone = new InMemorySyncClientRepository<PreferencesSyncItem>(null);
var laptopSync = new SyncClient(laptop, new JsonSyncService<PreferencesSyncItem>(uri, "laptop", new WebServiceRequestSettings()));
var phoneSync = new SyncClient(phone, new JsonSyncService<PreferencesSyncItem>(uri, "phone", new WebServiceRequestSettings()));

laptop.CreateOrEditItem(new PreferencesSyncItem { Id = "theme", Value = "dark", ModifiedDate = DateTimeOffset.Now });
var up = laptopSync.Sync(SyncPurpose.Normal, WorkState.None);
var down = phoneSync.Sync(SyncPurpose.Normal, WorkState.None);
Console.WriteLine("laptop uploaded {0}, phone downloaded {1}: theme = {2}", up.UploadSuccessCount, down.DownloadSuccessCount, phone.GetItems().Single(x => x.Id == "theme").Value);

// The same id is edited with a ModifiedDate taken at the time of this edit, so it is later than
// the laptop's.
phone.CreateOrEditItem(new PreferencesSyncItem { Id = "theme", Value = "light", ModifiedDate = DateTimeOffset.Now });
up = phoneSync.Sync(SyncPurpose.Normal, WorkState.None);
// Only the laptop's sync result is kept; the printout reads the item straight from the laptop
// repository.
down = laptopSync.Sync(SyncPurpose.Normal, WorkState.None);
Console.WriteLine("after the phone's edit the laptop has theme = {0}", laptop.GetItems().Single(x => x.Id == "theme").Value);
