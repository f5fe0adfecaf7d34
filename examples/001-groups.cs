// 001: create a group through the account services client and read it back, against the stand-in services
// (started first with: mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using AccountServices.Client;
using AccountServices.Models.Groups;

var client = new AccountServicesClient(new Uri("http://127.0.0.1:8642/accounts/"), new AccountServicesClientSettings());
var created = client.CreateGroup(new GroupDto { Name = "Tuesday Bible Study", Kind = GroupKind.SmallGroup }).Created;
Console.WriteLine("created group {0} with token {1}", created.GroupId, created.Token);
var read = client.GetGroup(created.Token).OK;
Console.WriteLine("read back: {0} ({1}), {2} group(s) named like it", read.Name, read.Kind, client.GetGroups(null, query: "bible study").OK.Groups.Count());
