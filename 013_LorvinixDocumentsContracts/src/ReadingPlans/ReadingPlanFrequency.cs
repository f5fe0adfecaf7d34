/*
 * JSON contract for how often a reading plan is scheduled: a mode plus optional days, with copy
 * and equivalence support.
 */
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.ReadingPlans
{
	public sealed class ReadingPlanFrequency : IHasEquivalence<ReadingPlanFrequency>
	{
		public ReadingPlanFrequency()
		{
		}

		[JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
		public ReadingPlanFrequencyMode Mode { get; set; }

		[JsonProperty("days", NullValueHandling = NullValueHandling.Ignore)]
		public ReadingPlanFrequencyDays? Days { get; set; }

		public ReadingPlanFrequency Clone()
		{
			return new ReadingPlanFrequency(this);
		}

		public void Validate()
		{
		}

		public bool IsEquivalentTo(ReadingPlanFrequency other)
		{
			if (other == null || other.Mode != Mode)
				return false;

			var otherDays = other.Days;
			var thisDays = Days;
			// Null and an explicit default both coalesce to the same value, so HasValue is
			// compared too: two nulls are equivalent, but null against
			// default(ReadingPlanFrequencyDays) is not.
			return (otherDays ?? default(ReadingPlanFrequencyDays)) == (thisDays ?? default(ReadingPlanFrequencyDays)) &&
				   otherDays.HasValue == thisDays.HasValue;
		}

		private ReadingPlanFrequency(ReadingPlanFrequency source)
		{
			Mode = source.Mode;
			Days = source.Days;
		}
	}
}
