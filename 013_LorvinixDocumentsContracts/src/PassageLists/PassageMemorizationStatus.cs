/*
 * Holds a passage's memorization state, a last visit date and a box index, as optional JSON fields
 * dropped when null. Clone copies both values, IsEquivalentTo compares them, and Validate requires
 * both to be set.
 */
using System;
using Sytato.Utility;
using Sytato.Utility.Json;
using Newtonsoft.Json;


namespace Lorvinix.Documents.Contracts.PassageLists
{
  public sealed class PassageMemorizationStatus
  {
    #region Fields/Constructors

    public PassageMemorizationStatus() { }

    private PassageMemorizationStatus(PassageMemorizationStatus source)
    {
      LastVisitedDate = source.LastVisitedDate;
      BoxIndex = source.BoxIndex;
    }

    #endregion

    #region Properties

    [JsonProperty("date", NullValueHandling = NullValueHandling.Ignore)]
    public DateTimeOffset? LastVisitedDate { get; set; }

    [JsonProperty("index", NullValueHandling = NullValueHandling.Ignore)]
    public long? BoxIndex { get; set; }

    #endregion

    #region Methods

    public bool IsEquivalentTo(PassageMemorizationStatus other)
    {
      if (other != null)
      {
        // Lifted nullable comparisons treat two nulls as equal and a null against a value as
        // different, so null/3 against null/3 is equivalent, but null/3 against a date/3 is not.
        if ((LastVisitedDate != other.LastVisitedDate || LastVisitedDate != null && LastVisitedDate.Value != other.LastVisitedDate.Value)
          || BoxIndex != other.BoxIndex || BoxIndex != null && BoxIndex.Value != other.BoxIndex.Value)
        {
          return false;
        }
        return true;
      }
      return false;
    }

    public PassageMemorizationStatus Clone()
    {
      return new PassageMemorizationStatus(this);
    }

    public void Validate()
    {
      if (LastVisitedDate == null)
        throw new Lorvinix.Sync.SyncItemException("Date must not be null");

      if (BoxIndex == null)
        throw new Lorvinix.Sync.SyncItemException("BoxIndex must not be null");
    }

    #endregion
  }
}
