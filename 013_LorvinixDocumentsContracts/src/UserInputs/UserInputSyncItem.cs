using System;
using Sytato.Utility;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.UserInputs
{
  /// <summary>
  /// A sync item containing user input text.
  /// This sync item can be used either to store an entire notebook, or per page, the choice is up to the client.
  /// </summary>
  public sealed class UserInputSyncItem : SyncItem
  {
    /// <summary>
    /// This is a mutable static field, unlike the const in WordFindSyncItem, so it can be
    /// reassigned at run time.
    /// </summary>
    public static string ServiceName = "UserInputs";

    /// <summary>
    /// Constructs an instance.
    /// </summary>
    public UserInputSyncItem()
    {
    }

    #region Properties

    /// <summary>
    /// The contents of this user input sync item. A user input document with valid rich text in the form:
    /// <![CDATA[<Document><Page></Page></Document>]]>.
    /// </summary>
    /// <value>The rich text.</value>
    [JsonProperty("richText", NullValueHandling = NullValueHandling.Ignore)]
    public string RichText { get; set; }

    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>A deep clone of this SyncItem</returns>
    public new UserInputSyncItem Clone()
    {
      return (UserInputSyncItem)this.CloneCore();
    }

    /// <summary>
    /// Joins a resource id and input id into a single string
    /// </summary>
    /// <param name="resourceId">Resource ID</param>
    /// <param name="inputId">User input's unique id</param>
    /// <returns>Joined string of format '{ resourceId }/{ inputId }'. This string is also the format used as the sync id for this user input. For example,
    /// a new user input can be stored as a sync item with the sync id: '{ resourceId }/{ unique user input label }'.</returns>
    public static string JoinSyncId(string resourceId, string inputId)
    {
      // There is no escaping. A '/' inside resourceId makes SplitSyncId split at that slash
      // instead, because it splits at the first '/' it finds.
      return resourceId + "/" + inputId;
    }

    /// <summary>
    /// Breakdown a '{ resourceId }/{ inputId }' type of string into its concrete resource and input types.
    /// </summary>
    /// <param name="syncId">The string in the format '{ resourceId }/{ inputId }'.</param>
    /// <param name="resourceId">Output the split resourceId.</param>
    /// <param name="inputId">Output the split inputId.</param>
    /// <exception cref="SyncItemException">Thrown if the syncId is malformed.</exception>
    public static void SplitSyncId(string syncId, out string resourceId, out string inputId)
    {
      try
      {
        // A count of 2 splits only at the first '/', so an inputId can contain more slashes. For
        // example, "a/b/c" gives "a" and "b/c".
        var split = syncId.Split(new[] { '/' }, 2);

        if (split.Length != 2)
        {
          // This is thrown as a FormatException so that the catch below wraps it. A null syncId
          // throws NullReferenceException, which is not caught.
          throw new FormatException("Invalid sync Id");
        }

        resourceId = split[0];
        inputId = split[1];
      }
      catch (FormatException formatException)
      {
        throw new SyncItemException("Failed to parse sync Id: '{0}'. Should be in the format '(resourceId)/(inputId)'".FormatInvariant(syncId), formatException);
      }
    }

    /// <summary>
    /// Tests the sync items for equality.
    /// </summary>
    /// <param name="other">The sync item to test for equality.</param>
    /// <returns>True if the two items are the same.</returns>
    protected override bool IsEquivalentToCore(SyncItem other)
    {
      // Only RichText is compared. Any other data for the item is not part of this check.
      return other is UserInputSyncItem && ((UserInputSyncItem)other).RichText == this.RichText;
    }

    /// <summary>
    /// Clone the core sync item.
    /// </summary>
    /// <returns>The clone.</returns>
    protected override SyncItem CloneCore()
    {
      return new UserInputSyncItem(this);
    }

    /// <summary>
    /// Any RichText is accepted, including null. The Document/Page shape described above is not
    /// enforced.
    /// </summary>
    protected override void ValidateCore()
    {
    }

    #endregion Public Methods

    #region Private Methods

    private UserInputSyncItem(UserInputSyncItem source)
      : base(source)
    {
      this.RichText = source.RichText;
    }

    #endregion Private Methods
  }
}
