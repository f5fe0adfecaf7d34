// 013: migrate a legacy clippings document, send its clipping to the stand-in clippings service and read it back;
// a resource list in its parameters form and its JSON (started first with: mono stubs/Services/bin/Debug/net48/Services.exe 8642).
using Lorvinix.Documents.Contracts.ClippingsDocs;
using Lorvinix.Documents.Contracts.ResourceLists;
using Sytato.Utility;
using Sytato.Utility.Json;

var clipping = ClippingsMigrationUtility.LoadXml("<clippings><items><clipping start-position='Bible.Jn3.16' created-at='2012-05-06T07:08:09Z' resource-id='LLS:1.0.30'>" +
	"<rich-text>For God so <b>loved</b> the world</rich-text><title>John 3:16</title><tags>love;gospel</tags></clipping></items></clippings>").Items.Single();
// the migration leaves the ids to its caller
clipping.Id = Guid.NewGuid();
clipping.Revision = GuidUtility.Create(ClippingsItemRevisionData.ClippingsItemRevisionImportNamespace, clipping.Id.ToString("N"));
var client = new ClippingsServiceClient(new Uri("http://127.0.0.1:8642/documents/clippings/"), null);
Console.WriteLine("created: {0}", client.CreateClippingsItems(new CreateClippingsItemsRequest { Items = new[] { clipping } }, null).NoContent);
var read = client.GetClippingsItems(new GetClippingsItemsRequest { Items = new[] { clipping.GetRevisionId() } }, null).OK.Items.Single();
Console.WriteLine("read back \"{0}\" tagged {1}: {2}", read.UserTitle, string.Join(", ", read.Tags), read.IsEquivalentTo(clipping));
var list = new CompositeResourceList { Providers = new ResourceList[] { new SingleResourceList { ResourceId = "LLS:1.0.30" }, new AllResourceList { Title = "Bibles" } }.ToReadOnlyCollection() };
Console.WriteLine(list.ToParametersDictionary());
Console.WriteLine(JsonUtility.ToJson(ResourceList.LoadFromParametersDictionary(new ParametersDictionary(list.ToParametersDictionary().ToString()))));
