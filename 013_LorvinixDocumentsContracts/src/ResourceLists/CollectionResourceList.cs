using System;
using System.IO;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ResourceLists
{
  /// <summary>
  /// Represents a resource list containing a collection of resources at a particular moment in time. 
  /// </summary>
  public sealed class CollectionResourceList : ResourceList
  {
    /// <summary>
    /// Constructs an instance
    /// </summary>
    public CollectionResourceList() : base()
    {
    }

    /// <summary>
    /// Constructs with the given parameters.
    /// </summary>
    /// <param name="pd">Must contain "CollectionName" and optionally "ResourceType".</param>
    public CollectionResourceList(ParametersDictionary pd)
    {
      string collectionName;
      // A missing CollectionName fails construction. An empty value is accepted here and is
      // rejected only if it is null, in Validate.
      if (!pd.TryGetValue("CollectionName", out collectionName))
      {
        throw new InvalidDataException("CollectionName not found while loading CollectionResourceList from ParametersDictionary");
      }
      CollectionName = collectionName;
      // ResourceType is optional and stays null when the key is absent, which keeps it out of the
      // JSON and out of ToParametersDictionary.
      ResourceType = pd.GetValueOrDefault("ResourceType");
    }

    /// <summary>
    /// Gets the kind of resource list.
    /// </summary>
    /// <value>The kind.</value>
    public override ResourceListKind Kind { get { return ResourceListKind.Collection; } }

    /// <summary>
    /// Gets or sets the name of the collection.
    /// </summary>
    /// <value>The name of the user collection.</value>
    [JsonProperty("collectionName", NullValueHandling = NullValueHandling.Ignore)]
    public String CollectionName  { get; set; }

    /// <summary>
    /// Gets or sets the resource type.
    /// </summary>
    /// <value>The type of the resource.</value>
    [JsonProperty("resourceType", NullValueHandling = NullValueHandling.Ignore)]
    public String ResourceType { get; set; }

    /// <summary>
    /// Clone the user collection resource.
    /// </summary>
    /// <returns></returns>
    public new CollectionResourceList Clone()
    {
      return (CollectionResourceList)this.CloneCore();
    }

    /// <summary>
    /// Converts to ParametersDictionary.
    /// </summary>
    public override ParametersDictionary ToParametersDictionary()
    {
      var builder = new ParametersDictionaryBuilder();
      // The empty key carries the list kind. This is how the parameters identify a collection
      // list.
      builder.Add("", "Collection"); // resource type is always "Collection"
      builder.Add("CollectionName", CollectionName);
      // ResourceType is written only when it is set. This keeps the output matching what the
      // ParametersDictionary constructor reads back.
      ResourceType.IfNotNull(x => builder.Add("ResourceType", x));

      return builder.ToParametersDictionary();
    }

    /// <summary>
    /// Tests the sync items for equality.
    /// </summary>
    /// <param name="other">The sync item to test for equality.</param>
    /// <returns>True if the two items are the same.</returns>
    protected override bool IsEquivalentToCore(ResourceList other)
    {
      var collectionResourceList = other as CollectionResourceList;

      // Both names are compared with ordinal string equality, which is case-sensitive. A null
      // matches only another null.
      return collectionResourceList != null && collectionResourceList.CollectionName == this.CollectionName && collectionResourceList.ResourceType == this.ResourceType;
    }

    /// <summary>
    /// Clone the core sync item.
    /// </summary>
    /// <returns>The clone.</returns>
    protected override ResourceList CloneCore()
    {
      return new CollectionResourceList(this);
    }

    /// <summary>
    /// Vallidates the sync item.
    /// WARNING: This method is invoked by the infrastructure, do not invoke on your own.
    /// </summary>
    public override void Validate()
    {
      // Only CollectionName is required. An empty string passes this check.
      if (this.CollectionName == null)
      {
        throw new SyncItemException("Collection resource list must have a name set.");
      }
    }

    #region Private Methods

    private CollectionResourceList(CollectionResourceList source)
      : base(source)
    {
      this.CollectionName = source.CollectionName;
      this.ResourceType = source.ResourceType;
    }

    #endregion
  }
}
