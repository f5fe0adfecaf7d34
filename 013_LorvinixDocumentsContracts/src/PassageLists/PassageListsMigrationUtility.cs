/*
 * Converts a passage list stored as XML into a PassageListSyncItem and computes ranks from list
 * positions. LoadFromXml parses the root element and builds the resource list from a provider
 * attribute through ResourceList.LoadFromParametersDictionary. It then walks the Items element's
 * children in document order, turning each Ref or Head element into a PassageListItem. Missing or
 * unexpected elements raise FormatException through the shared helpers, and malformed XML fails in
 * XElement.Parse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using Sytato.Utility;
using Lorvinix.Documents.Contracts.ResourceLists;
using Lorvinix.Sync;
namespace Lorvinix.Documents.Contracts.PassageLists
{
  #region PassageListsMigrationUtility

  public static class PassageListsMigrationUtility
  {
    /// <summary>
    /// Ranks start one gap in, so the first position never gets rank zero: with a gap G, index 0
    /// gives G, index 1 gives 2G and index 4 gives 5G, and neighbouring positions always differ by
    /// exactly G.
    /// </summary>
    public static long GetRankFromPositionIndex(long positionIndex)
      {
      return ((positionIndex + 1) * PassageListSyncItem.DefaultRankGap);
    }
    #region XML Serialization constants

    private static class XmlElementNames
    {
      public const string PassageListFile = "PassageList";
      public const string Items = "Items";
      public const string Item = "Item";
      public const string Reference = "Ref";
      public const string Head = "Head";
    }

    private static class XmlAttributeNames
    {
      public const string PassageListResourceListProvider = "PassageListResourceListProvider";
      public const string PreviewResourceListProvider = "PreviewResourceListProvider";
    }

    #endregion

    #region Load from XML

    /// <summary>
    /// Expects a root element whose Items child holds only Ref and Head elements, for example Items
    /// containing a Head followed by two Ref entries; the root element's own name is not checked.
    /// </summary>
    public static void LoadFromXml(string xml, out PassageListSyncItem passageListSyncItem)
    {
      var document = XElement.Parse(xml);

      passageListSyncItem = new PassageListSyncItem();

      // The resource list comes from the passage list provider attribute, or else the preview
      // provider attribute; when both are absent the list stays null rather than failing.
      var resourceListProvider = document.Attribute(XmlAttributeNames.PassageListResourceListProvider)
        ?? document.Attribute(XmlAttributeNames.PreviewResourceListProvider);
      passageListSyncItem.ResourceList = resourceListProvider == null
        ? null
        : ResourceList.LoadFromParametersDictionary(new ParametersDictionary(resourceListProvider.Value));

      // GetRequiredElement throws a FormatException naming "Items" when that child is absent; an
      // Items element with no children gives an empty item collection.
      var items = GetRequiredElement(document, XmlElementNames.Items);
      if (items == null)
        throw CreateMissingElementException("items");

      var passageListItems = new List<PassageListItem>();
      foreach (var item in items.Elements())
      {
        // Each item gets exactly one of Reference or Head, set from the element's Value, which
        // joins all text inside it, including text of nested elements.
        var passageListItem = new PassageListItem();

        // Any other child name, such as a misspelled element, stops the whole load with a
        // FormatException mentioning ref/head instead of skipping that entry.
        if (item.Name == XmlElementNames.Reference)
          passageListItem.Reference = item.Value;
        else if (item.Name == XmlElementNames.Head)
          passageListItem.Head = item.Value;
        else
          throw CreateMissingElementException("ref/head");

        passageListItems.Add(passageListItem);
      }

      // The items are wrapped read-only, in the same order as the XML children.
      passageListSyncItem.Items = new ReadOnlyCollection<PassageListItem>(passageListItems);
    }
    
    private static ResourceList GetResourceListFromParametersDictionary(string dictionaryContent)
    {
      ParametersDictionary pd = new ParametersDictionary(dictionaryContent);
      string type = pd[""];
      switch (type)
      {
        case "All":
          ResourceList allResourceList = new AllResourceList() { Title = pd["Title"], ResourceType = pd.GetValueOrDefault("ResourceType") };
          return allResourceList;

        case "ByDataType":
          ResourceList byDataTypeResourceList = new ByDataTypeResourceList() { Title = pd["Title"], DataType = pd["DataType"] };
          return byDataTypeResourceList;

        case "Collection":
          ResourceList collectionResourceList = new CollectionResourceList() { CollectionName = pd["CollectionName"], ResourceType = pd.GetValueOrDefault("ResourceType") };
          return collectionResourceList;

        case "GroupedText":
          var groupedTextResourceIds = new ReadOnlyCollection<string>(pd["ResourceIds"].Split(','));      
          ResourceList groupedTextResourceList = new GroupedTextResourceList() { Title = pd["Title"], ResourceIds = groupedTextResourceIds };
          return groupedTextResourceList;

        case "Multiple":
          var multipleResourceIds = new ReadOnlyCollection<string>(pd["ResourceIds"].Split(','));
          ResourceList multipleResourceList = new MultipleResourceList() { ResourceIds = multipleResourceIds };
          return multipleResourceList;

        case "MyContent":
          ResourceList myContentResourceList = new MyContentResourceList() { Title = pd["Title"] };
          return myContentResourceList;

        case "Open":
          ResourceList openResourceList = new OpenResourceList() { Title = pd["Title"], ResourceType = pd.GetValueOrDefault("ResourceType") };
          return openResourceList;

        case "Single":
          ResourceList singleResourceList = new SingleResourceList() { ResourceId = pd["ResourceId"] };
          return singleResourceList;

        case "Top":
          ResourceList topResourceList = new TopResourceList() { Title = pd["Title"], DataType = pd["DataType"], ResultLimit = int.Parse(pd["ResultLimit"]), ResourceType = pd.GetValueOrDefault("ResourceType") };
          return topResourceList;

        case "Composite":
          List<ResourceList> providers = new List<ResourceList>();
          foreach (var entry in pd.Where(x => x.Key != ""))
          {
            providers.Add(GetResourceListFromParametersDictionary(entry.Value));
          }
          ResourceList compositeResourceList = new CompositeResourceList() { Providers = new ReadOnlyCollection<ResourceList>(providers) };
          return compositeResourceList;
      }
      throw new ArgumentOutOfRangeException();
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Looks only for a direct child with the exact name and turns its absence into a
    /// FormatException instead of returning null.
    /// </summary>
    private static XElement GetRequiredElement(XElement fatherElement, string elementName)
    {
      var element = fatherElement.Element(elementName);

      if (element == null)
        throw CreateMissingElementException(elementName);

      return element;
    }

    /// <summary>
    /// Returns the exception rather than throwing it; each caller throws it, which keeps the throw
    /// visible at the call site.
    /// </summary>
    private static FormatException CreateMissingElementException(string element)
    {
      return new FormatException("Missing element \"" + element + "\" in XML word find source.");
    }

    private static FormatException CreateMissingAttributeException(string attribute, string element)
    {
      return new FormatException("Missing attribute \"" + attribute + "\" in element \"" + element + "\" in XML word find source.");
    }

    #endregion
  }

  #endregion
}
