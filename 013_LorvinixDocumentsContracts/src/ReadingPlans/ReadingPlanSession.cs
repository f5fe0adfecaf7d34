using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;
namespace Lorvinix.Documents.Contracts.ReadingPlans
{
  /// <summary>
  /// A sync item representing one session of a reading plan.
  /// </summary>
  public sealed class ReadingPlanSession : IHasEquivalence<ReadingPlanSession>
  {
    /// <summary>
    /// Constructs an instance.
    /// </summary>
    public ReadingPlanSession()
    {
    }

    #region Properties

    /// <summary>
    /// The calender day associated with this reading plan session. This will be used to
    /// determine what reading session to display to the user based on what day it is.
    /// </summary>
    /// <value>The day.</value>
    [JsonProperty("date", NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(IsoDateOnlyJsonConverter))]
    public DateTime Date { get; set; }

    /// <summary>
    /// The title for this reading plan session.
    /// </summary>
    /// <value>The title.</value>
    [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
    public string Title { get; set; }

    /// <summary>
    /// The list of readings for this reading plan session. When displayed to the user the lowest indexed reading
    /// should be displayed first followed in ascending order (0...Readings.Count). The deeper collections are
    /// to group internal readings and the logic for how they should be grouped and what ordering the inner
    /// collection is specific to a reading plan.
    /// </summary>
    /// <value>The readings.</value>
    [JsonProperty("readings", NullValueHandling = NullValueHandling.Ignore)]
    public ReadOnlyCollection<ReadOnlyCollection<ReadingPlanSessionReading>> Readings { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Clones the reading plan session.
    /// </summary>
    /// <returns>ReadingPlanSession.</returns>
    public ReadingPlanSession Clone()
    {
      // Goes through the private copy constructor, so the copy gets new outer and inner reading
      // lists and a cloned copy of each reading.
      return new ReadingPlanSession(this);
    }

    /// <summary>
    /// Validate the items properties and throw an exception if it's in an invalid state.
    /// WARNING: Do not access this directly.  This is for the infrastructure's use only.
    /// Use Items.Add() instead.
    /// </summary>
    public void Validate()
    {
      // Validate readings
      if (Readings == null)
      {
        // A null outer list is rejected here, but an empty outer list passes, because the lambda
        // below never runs.
        throw new SyncItemException("Readings can not be null.");
      }

      Readings.ForEach((x) =>
        {
          // Each inner group must hold at least one reading. A null group or an empty group fails
          // the whole session.
          if (x.IsNullOrEmpty())
          {
            throw new SyncItemException("Reading plan session is missing readings.");
          }

          // Null readings are reported with their own message before Validate is called on them,
          // so a null entry does not surface as a NullReferenceException.
          x.ForEach((y) =>
            {
              // crash triage
              if (y == null)
                throw new SyncItemException("ReadingPlanSessionReading should not be null");

              y.Validate();}); }); }
    #endregion

    #region IHasEquivalency Members

    /// <summary>
    /// Determines whether this instance is equivalent to another instance.
    /// </summary>
    /// <param name="other">The object to compare against.</param>
    /// <returns><c>true</c> if the instances are equivalent; otherwise, <c>false</c>.</returns>
    public bool IsEquivalentTo(ReadingPlanSession other)
    {
      // Readings are compared group by group and then reading by reading, in order. If
      // other.Readings is null, this line depends on how AreEqual handles a null receiver.
      return other != null &&
             other.Date == this.Date &&
             other.Title == this.Title &&
             other.Readings.AreEqual(this.Readings, ObjectUtility.CreateEqualityComparer<ReadOnlyCollection<ReadingPlanSessionReading>>(EnumerableUtility.AreEqual));
    }

    #endregion

    #region Private Methods

    private ReadingPlanSession(ReadingPlanSession source)
    {
      Date = source.Date;
      Title = source.Title;
      // A null Readings stays null. Otherwise each inner group is copied into a new read-only
      // list.
      Readings = source.Readings.IfNotNull(x => x.Select(CloneReadingPlanSessionReadings).ToList().AsReadOnly());
    }

    private static ReadOnlyCollection<ReadingPlanSessionReading> CloneReadingPlanSessionReadings(ReadOnlyCollection<ReadingPlanSessionReading> readings)
    {
      // Null readings inside a group are kept as null entries, so a copy of an invalid session
      // stays just as invalid.
      return readings.IfNotNull(x => x.Select(r => r.IfNotNull(z => z.Clone())).ToList().AsReadOnly());
    }

    #endregion
  }
}
