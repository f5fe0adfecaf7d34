/*
 * The settings of a reading plan: an optional resource id, range, frequency, start date and
 * timeframe. In JSON, null members are omitted and the start date is written as an ISO date only.
 * Clone deep-copies the nested parts through a private copy constructor, and Validate and
 * IsEquivalentTo check each part in turn.
 */
namespace Lorvinix.Documents.Contracts.ReadingPlans {
	using System;
	using Sytato.Utility;
	using Sytato.Utility.IfNotNull;
	using Sytato.Utility.Json.Converters;
	using Lorvinix.Sync;
	using Newtonsoft.Json;

	public sealed class ReadingPlanSettings : IHasEquivalence<ReadingPlanSettings> {

		#region JSON serialized properties

		[JsonProperty(PropertyName = "resourceId", NullValueHandling = NullValueHandling.Ignore)]
		public string ResourceId { get; set; }

		[JsonProperty(PropertyName = "range", NullValueHandling = NullValueHandling.Ignore)]
		public ReadingPlanRange Range { get; set; }

		[JsonProperty(PropertyName = "frequency", NullValueHandling = NullValueHandling.Ignore)]
		public ReadingPlanFrequency Frequency { get; set; }

		[JsonProperty(PropertyName = "startDate", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(IsoDateOnlyJsonConverter))]
		public DateTime StartDate { get; set; }

		[JsonProperty(PropertyName = "timeframe", NullValueHandling = NullValueHandling.Ignore)]
		public ReadingPlanTimeframe Timeframe { get; set; }

		#endregion


		//For JSON serensization
		public ReadingPlanSettings() {
		}

		private ReadingPlanSettings( ReadingPlanSettings source ) {
			this.ResourceId = source.ResourceId;
			// Range, frequency and timeframe are cloned when present, so edits to the copy do not
			// reach the source. The string and the date are copied directly.
			this.Range = source.Range.IfNotNull(x => x.Clone());
			this.Frequency = source.Frequency.IfNotNull(x => x.Clone());
			this.StartDate = source.StartDate;
			this.Timeframe = source.Timeframe.IfNotNull(x => x.Clone());
		}

		public ReadingPlanSettings Clone() {
			return new ReadingPlanSettings(this);
		}

		public void Validate() {
			// A null resource id passes, and only an id that is set is checked for legality.
			if ( this.ResourceId != null && !ResourceIdUtility.IsLegalId(this.ResourceId) )
				throw new SyncItemException(StringUtility.FormatInvariant("Invalid resource id: '{0}'", this.ResourceId));

			// Range is optional and is validated only when present, whereas frequency and
			// timeframe must be set.
			this.Range.IfNotNull(x => x.Validate());

			if ( this.Frequency == null )
				throw new SyncItemException("Reading plan needs a frequency.");
			this.Frequency.Validate();
			
			if ( this.Timeframe == null )
				throw new SyncItemException("Reading plan needs a time frame.");
			this.Timeframe.Validate();
		}

		public bool IsEquivalentTo( ReadingPlanSettings other ) {
			return ( other != null
					 && other.ResourceId == this.ResourceId
					 && Equivalence.AreEquivalent(other.Range, this.Range)
					 && Equivalence.AreEquivalent(other.Frequency, this.Frequency)
					 && other.StartDate == this.StartDate
			         && Equivalence.AreEquivalent(other.Timeframe, Timeframe));
		}

	}
}
