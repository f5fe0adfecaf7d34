/*
 * Represents a resource list that names exactly one resource by its id. It round-trips through a
 * ParametersDictionary, with the kind under the empty key and the id under ResourceId. It plugs
 * into the ResourceList base through CloneCore and IsEquivalentToCore.
 */
using System.IO;
using Sytato.Utility;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourceLists
{
  public class SingleResourceList : ResourceList
  {
    public SingleResourceList() { }

    /// <summary>
    /// Loading fails with InvalidDataException when the ResourceId key is absent; the id value
    /// itself is checked only later, by Validate.
    /// </summary>
    public SingleResourceList(ParametersDictionary pd)
    {
      string res;
      if (!pd.TryGetValue("ResourceId", out res))
      {
        throw new InvalidDataException("ResourceId not found while loading SingleResourceList from ParametersDictionary");
      }
      ResourceId = res;
    }

    public override ResourceListKind Kind
    {
      get { return ResourceListKind.Single; }
    }
    
    [JsonProperty("resourceId", NullValueHandling = NullValueHandling.Ignore)]
    public string ResourceId { get; set; }
    
    public SingleResourceList Clone()
    {
      return (SingleResourceList)CloneCore();
    }

    public override ParametersDictionary ToParametersDictionary()
    {
      var builder = new ParametersDictionaryBuilder();
      // The empty key holds the kind tag "Single", next to the id under ResourceId.
      builder.Add("", "Single");
      builder.Add("ResourceId", ResourceId);
      return builder.ToParametersDictionary();
    }

    public override void Validate()
    {
      if (!ResourceIdUtility.IsLegalId(ResourceId))
        throw new Lorvinix.Sync.SyncItemException("Single Resource List resource ID \"" + ResourceId + "\" is invalid.");
    }

    protected override bool IsEquivalentToCore(ResourceList other)
    {
      SingleResourceList typedOther = other as SingleResourceList;
      // Only ResourceId is compared here; a list of any other type is never equivalent.
      return typedOther != null
             && ResourceId == typedOther.ResourceId;
    }

    protected override ResourceList CloneCore()
    {
      return new SingleResourceList(this);
    }

    private SingleResourceList(SingleResourceList source) : base (source)
    {
      ResourceId = source.ResourceId;
    }
  }
}
