/*
 * A reading plan schedule made of an id, serialized as a lowercase GUID without dashes, and a
 * read-only list of sessions. Clone builds a deep copy through a private copy constructor that
 * clones each non-null session. Equivalence compares the id and then the sessions element by
 * element, using the sessions' own equivalence comparer. Validate requires at least one session
 * and validates each one in turn.
 */
namespace Lorvinix.Documents.Contracts.ReadingPlans {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using Sytato.Utility;
	using Sytato.Utility.IfNotNull;
	using Sytato.Utility.Json.Converters;
	using Lorvinix.Sync;
	using Newtonsoft.Json;

	public sealed class ReadingPlanSchedule : IHasEquivalence<ReadingPlanSchedule> {

		#region JSON serialized properties

		[JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(GuidLowerNoDashJsonConverter))]
		public Guid ScheduleId { get; set; }

		[JsonProperty(PropertyName = "sessions", NullValueHandling = NullValueHandling.Ignore)]
		public ReadOnlyCollection<ReadingPlanSession> Sessions { get; set; }

		#endregion


		//For JSON serensization
		public ReadingPlanSchedule() {
		}

		public bool IsEquivalentTo( ReadingPlanSchedule other ) {
			return other != null 
				&& other.ScheduleId == this.ScheduleId
				&& other.Sessions.AreEqual(this.Sessions, Equivalence.GetEqualityComparer<ReadingPlanSession>());
		}

		private ReadingPlanSchedule( ReadingPlanSchedule source ) {
			this.ScheduleId = source.ScheduleId;
			// A null sessions list stays null and null entries stay null, while every other
			// session is cloned, so the copy shares no session object with the source.
			this.Sessions = source.Sessions.IfNotNull(readingPlanSessions => readingPlanSessions
			                                                                 	.Select(readingPlanSession => readingPlanSession.IfNotNull( planSession => planSession.Clone()))
			                                                                 	.ToList()
			                                                                 	.AsReadOnly());
		}

		public ReadingPlanSchedule Clone() {
			return new ReadingPlanSchedule(this);
		}

		public void Validate() {
			// Both a null list and an empty list fail here, before any session is checked.
			if ( this.Sessions.IsNullOrEmpty() )
				throw new SyncItemException("Reading plan schedule missing sessions.");

			this.Sessions.ForEach(x => {
			                      	if ( x == null )
			                      		throw new SyncItemException("ReadingPlanSession should not be null");
			                      	x.Validate();
			                      });
		}
	}
}
