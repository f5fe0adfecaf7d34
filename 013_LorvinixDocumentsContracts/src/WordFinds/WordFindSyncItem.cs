using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Lorvinix.Documents.Contracts.WordFinds
{
  /// <summary>
  /// Represents a WordFind sync item.
  /// </summary>
  public sealed class WordFindSyncItem : SyncItem
  {
    public const string ServiceName = "WordFinds";
    /// <summary>
    /// Static readonly rather than const, so other assemblies read the value at run time instead of
    /// baking it in when they compile.
    /// </summary>
    public static readonly long DefaultRankGap = 1000000000;

    /// <summary>
    /// Constructs an instance.
    /// </summary>
    public WordFindSyncItem()
    {
    }

    /// <summary>
    /// Gets or sets the word find's title.
    /// </summary>
    /// <value>The title.</value>
    [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the resource id for the resource associated with the word find.
    /// </summary>
    /// <value>The book id.</value>
    [JsonProperty("resourceId", NullValueHandling = NullValueHandling.Ignore)]
    public string ResourceId { get; set; }

    /// <summary>
    /// Gets or sets the word find's locale.
    /// </summary>
    /// <value>The name of the word find's locale.</value>
    [JsonProperty("culture", NullValueHandling = NullValueHandling.Ignore)]
    public string Culture { get; set; }

    /// <summary>
    /// Gets or sets how to display the word find words in the reader.
    /// </summary>
    /// <value>The word find's display type.</value>
    [JsonProperty("display", NullValueHandling = NullValueHandling.Ignore)]
    public WordFindDisplay? Display { get; set; }

    /// <summary>
    /// Gets or sets the size of the word find grid.
    /// </summary>
    /// <value>The size of the grid</value>
    [JsonProperty("size", NullValueHandling = NullValueHandling.Ignore)]
    public WordFindSize? Size { get; set; }

    /// <summary>
    /// Gets or sets if you can travel upwards
    /// </summary>
    /// <value>To allow upwards</value>
    [JsonProperty("allowUp", NullValueHandling = NullValueHandling.Ignore), DefaultValue(false)]
    public bool AllowUp { get; set; }

    /// <summary>
    /// Gets or sets if you can travel left.
    /// </summary>
    /// <value>To allow left.</value>
    [JsonProperty("allowLeft", NullValueHandling = NullValueHandling.Ignore), DefaultValue(false)]
    public bool AllowLeft { get; set; }

    /// <summary>
    /// Gets or sets if you can travel diagonally
    /// </summary>
    /// <value>To allow diagonal</value>
    [JsonProperty("allowDiagonals", NullValueHandling = NullValueHandling.Ignore), DefaultValue(false)]
    public bool AllowDiagonals { get; set; }

    /// <summary>
    /// Gets or sets if you can travel backwards.
    /// </summary>
    /// <value>To allow backwards.</value>
    [JsonProperty("allowBackwards", NullValueHandling = NullValueHandling.Ignore), DefaultValue(false)]
    public bool AllowBackwards { get; set; }

    /// <summary>
    /// Gets or sets the grid.
    /// </summary>
    /// <value>The grid.</value>
    [JsonProperty("grid", NullValueHandling = NullValueHandling.Ignore)]
    public ReadOnlyCollection<string> Grid { get; set; }

    /// <summary>
    /// Gets or sets the words.
    /// </summary>
    /// <value>The words.</value>
    [JsonProperty("words", NullValueHandling = NullValueHandling.Ignore)]
    public Sytato.Utility.ReadOnlyDictionary<string, Word> Words { get; set; }

    /// <summary>
    /// Gets or sets the passage reference.
    /// </summary>
    /// <value>The passage.</value>
    [JsonProperty("passage", NullValueHandling = NullValueHandling.Ignore)]
    public string Passage { get; set; }

    /// <summary>
    /// Gets or sets the word find's references.
    /// </summary>
    /// <value>References.</value>
    [JsonProperty("references", NullValueHandling = NullValueHandling.Ignore)]
    public ReadOnlyCollection<string> References { get; set; }

    /// <summary>
    /// Converts a <see cref="Guid"/> to a sync item id.
    /// </summary>
    /// <param name="guid">The guid.</param>
    /// <returns>The sync item id.</returns>
    /// <remarks>The conversion is performed by converted to non-dashed GUID string format.
    /// This is the shortest text-format that guids support.
    /// Conversion must be two-way: see <see cref="ConvertIdToGuid"/>. </remarks>
    public static string ConvertGuidToId(Guid guid)
    {
      // Produces 32 lowercase hex digits with no dashes. ConvertIdToGuid accepts only this exact
      // form.
      return guid.ToLowerNoDashString();
    }

    /// <summary>
    /// Converts a sync item id to a <see cref="Guid"/>.
    /// </summary>
    /// <param name="id">The sync item id.</param>
    /// <returns>The guid.</returns>
    /// <remarks>Conversion must be two-way: see <see cref="ConvertGuidToId"/>. </remarks>
    public static Guid ConvertIdToGuid(string id)
    {
      Guid result;
      // The round-trip check rejects any id that parses but is not written in the canonical form,
      // such as uppercase or dashed text. This keeps exactly one id per GUID.
      if (!GuidUtility.TryParse(id, out result) || id != WordFindSyncItem.ConvertGuidToId(result))
      {
        throw new SyncItemException("ID must be a GUID in the default format.");
      }
      return result;
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>A deep clone of this instance.</returns>
    public new WordFindSyncItem Clone()
    { return (WordFindSyncItem)CloneCore(); }

    #region Protected Methods

    /// <summary>
    /// Implement this method for custom equivalence checks.
    /// NOTE: Typically, one should not access this method directly. Use IsEquivalentTo instead.
    /// </summary>
    /// <param name="other">Left hand side of the comparison.</param>
    /// <returns>True if the two instances are equivalent; false, otherwise.</returns>
    protected override bool IsEquivalentToCore(SyncItem other)
    {
      WordFindSyncItem wordFind = other as WordFindSyncItem;

      // Grid and References are compared in order. Words are compared by key and by Word
      // equivalence, so two Word values that are equivalent but not the same object still count as
      // equal.
      return wordFind != null && (Title == wordFind.Title && ResourceId == wordFind.ResourceId && Culture == wordFind.Culture && 
        Display == wordFind.Display && Size == wordFind.Size && AllowUp == wordFind.AllowUp && AllowLeft == wordFind.AllowLeft &&
        AllowDiagonals == wordFind.AllowDiagonals && AllowBackwards == wordFind.AllowBackwards && wordFind.Grid.AreEqual(Grid) &&
        wordFind.Words.AreEqual(Words, new GenericEqualityComparer<KeyValuePair<string, Word>>((x, y) => (x.Key == y.Key && x.Value.IsEquivalentTo(y.Value)))) &&
        Passage == wordFind.Passage && wordFind.References.AreEqual(References));
    }

    /// <summary>
    /// Implement this method for custom serialization.
    /// Override this to ensure your derived instances are returned by the Owner's Items collection properly.
    /// </summary>
    /// <returns>A deep clone of this instance.</returns>
    protected override SyncItem CloneCore()
    {
      return new WordFindSyncItem(this);
    }

    /// <summary>
    /// Implement this method for custom validation.
    /// NOTE: Typically, one should not access this method directly. Use IsEquivalentTo instead.
    /// WARNING: Do not access this method directly. This is just a place for the infrastructure to call and for implementers to override. Use this.Items.Add instead.
    /// </summary>
    protected override void ValidateCore()
    {
      if (Title == null)
      {
        throw new SyncItemException("Word Finds must have a title");
      }

      // A null ResourceId is allowed. A non-null ResourceId must pass IsLegalId, so an empty
      // string is checked here rather than skipped.
      if (ResourceId != null && !ResourceIdUtility.IsLegalId(ResourceId))
      {
        throw new SyncItemException("Invalid resource id: '{0}'".FormatInvariant(ResourceId));
      }

      if (Culture == null)
      {
        throw new SyncItemException("Word Finds must have a culture");
      }

      if (!Display.HasValue)
      {
        throw new SyncItemException("Word Finds must have a display mode");
      }

      if (!Size.HasValue)
      {
        throw new SyncItemException("Word Finds must have a size");
      }

      if (Grid == null)
      {
        throw new SyncItemException("Word Finds has to have a grid");
      }

      // A null row is rejected, but an empty string row is allowed.
      if (Grid.Any(item => item == null))
      {
        throw new SyncItemException("Word Finds cannot have an empty grid row");
      }

      if (Passage == null)
      {
        throw new SyncItemException("Word Finds must have a passage");
      }

      // References is not checked for null first: it is always set (a migrated word find has an
      // empty list). This check runs before the Words check, so the order of the failure messages
      // follows the order of these checks.
      if (References.Any(item => item == null))
      {
        throw new SyncItemException("Word Finds cannot have empty reference");
      }

      if (Words == null)
      {
        throw new SyncItemException("Word Finds has to have words");
      }

      // Words has already been checked for null just above. Each Word validates itself, and the
      // first failure stops validation.
      Words.EmptyIfNull().ForEach(x => x.Value.Validate());
    }

    #endregion Protected Methods

    #region Private Methods

    private WordFindSyncItem(WordFindSyncItem source) : base(source)
    {
      Title = source.Title;
      // An empty ResourceId is normalized to null in the copy. With NullValueHandling.Ignore, the
      // clone then leaves the field out of the JSON instead of writing "".
      ResourceId = source.ResourceId.IsNullOrEmpty() ? null : source.ResourceId;
      Culture = source.Culture;
      Display = source.Display;
      Size = source.Size;
      AllowUp = source.AllowUp;
      AllowLeft = source.AllowLeft;
      AllowDiagonals = source.AllowDiagonals;
      AllowBackwards = source.AllowBackwards;
      // Grid and References are copied into new wrappers so the clone does not share the source's
      // collection. Both are always set (Validate requires a grid; a migrated word find has empty
      // References), so a null source collection is not guarded against here.
      Grid = new ReadOnlyCollection<string>(source.Grid);
      // Each Word value is cloned, so changing a Word in the clone leaves the source's Word
      // unchanged.
      Words = new Sytato.Utility.ReadOnlyDictionary<string, Word>(source.Words.ToDictionary(item => item.Key, item => item.Value.Clone()));
      Passage = source.Passage;
      References = new ReadOnlyCollection<string>(source.References);
    }

    #endregion Private Methods
  }
}
