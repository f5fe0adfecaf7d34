/*
 * Describes how long a reading plan runs: a mode plus an optional number or date, depending on
 * what the mode requires. Clone copies all three values, Validate checks the value that each mode
 * needs, and equivalence compares all three.
 */
namespace Lorvinix.Documents.Contracts.ReadingPlans {
	using System;
	using Sytato.Utility;
	using Sytato.Utility.Json.Converters;
	using Lorvinix.Sync;
	using Newtonsoft.Json;

	public sealed class ReadingPlanTimeframe : IHasEquivalence<ReadingPlanTimeframe> {

		#region JSON serialized properties

		[JsonProperty(PropertyName = "mode", NullValueHandling = NullValueHandling.Ignore)]
		public ReadingPlanTimeframeMode Mode { get; set; }

		[JsonProperty(PropertyName = "number", NullValueHandling = NullValueHandling.Ignore)]
		public int? Number { get; set; }

		[JsonProperty(PropertyName = "date", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(IsoDateOnlyJsonConverter))]
		public DateTime? Date { get; set; }

		#endregion


		//For JSON serensization
		public ReadingPlanTimeframe() {
		}

		private ReadingPlanTimeframe(ReadingPlanTimeframe source) {
			this.Mode = source.Mode;
			this.Number = source.Number;
			this.Date = source.Date;
		}

		public ReadingPlanTimeframe Clone() {
			return new ReadingPlanTimeframe(this);
		}

		public void Validate() {

			// Weeks, Sessions and Verses each count something, so they require Number; Date is not
			// checked for these modes.
			if ( this.Mode == ReadingPlanTimeframeMode.Weeks
				|| this.Mode == ReadingPlanTimeframeMode.Sessions
				|| this.Mode == ReadingPlanTimeframeMode.Verses ) {

				if ( !this.Number.HasValue )
					throw new SyncItemException("Number must be specified for weeks, sessions, and verses timeline modes.");
			}

			// SpecificDate requires Date, and any other mode, or an extra Number, passes without
			// further checks.
			if ( this.Mode == ReadingPlanTimeframeMode.SpecificDate ) {
				if ( !this.Date.HasValue )
					throw new SyncItemException("Date must be specified for Specific Date timeline mode.");
			}
		}

		public bool IsEquivalentTo( ReadingPlanTimeframe other ) {
			// Nullable comparisons treat two nulls as equal and a null compared with a value as
			// unequal.
			return other != null
				   && other.Mode == this.Mode
				   && other.Number == this.Number
				   && other.Date == this.Date;
		}
	}
}
