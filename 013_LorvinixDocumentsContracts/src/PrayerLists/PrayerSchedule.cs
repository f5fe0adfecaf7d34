/*
 * Describes when a prayer recurs: an enabled flag, optional start and end dates each with its own
 * use flag, a recurrence kind, and the fields each kind reads. Properties serialize to JSON with
 * defaults and nulls left out, and dates go through a date-only converter. Clone and
 * IsEquivalentTo both cover all twelve properties. Validate checks the shared fields first, then
 * only the fields the chosen recurrence needs.
 */
using System;
using System.ComponentModel;
using Sytato.Utility;
using Sytato.Utility.Json.Converters;
using Lorvinix.Sync;
using Newtonsoft.Json;

namespace Lorvinix.Documents.Contracts.PrayerLists
{
	public sealed class PrayerSchedule : IHasEquivalence<PrayerSchedule>
	{
		/// <summary>
		/// Declared explicitly because the private copy constructor would otherwise remove the
		/// implicit parameterless one.
		/// </summary>
		public PrayerSchedule()
		{
		}

		/// <summary>
		/// False is the declared default, so a disabled schedule writes no isEnabled field.
		/// </summary>
		[DefaultValue(false)]
		[JsonProperty("isEnabled", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Independent of UseStartDate: a date may be stored while the flag is off, and Validate
		/// requires it only when the flag is on.
		/// </summary>
		[JsonProperty("startDate", NullValueHandling = NullValueHandling.Ignore)]
		[JsonConverter(typeof(IsoDateOnlyJsonConverter))]
		public DateTime? StartDate { get; set; }

		[JsonProperty("useStartDate", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(false)]
		public bool UseStartDate { get; set; }

		[JsonConverter(typeof(IsoDateOnlyJsonConverter))]
		[JsonProperty("endDate", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? EndDate { get; set; }

		[DefaultValue(false)]
		[JsonProperty("useEndDate", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool UseEndDate { get; set; }

		/// <summary>
		/// Daily is the declared default, so a Daily schedule writes no recurrence field.
		/// </summary>
		[DefaultValue(PrayerScheduleRecurrence.Daily)]
		[JsonProperty("recurrence", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PrayerScheduleRecurrence Recurrence { get; set; }

		[JsonProperty("interval", NullValueHandling = NullValueHandling.Ignore)]
		public int? Interval { get; set; }

		/// <summary>
		/// Read only for Weekly recurrence; Validate checks that it is present but does not parse
		/// its contents.
		/// </summary>
		[JsonProperty("weeklyDays", NullValueHandling = NullValueHandling.Ignore)]
		public string WeeklyDays { get; set; }

		[JsonProperty("monthlyDay", NullValueHandling = NullValueHandling.Ignore)]
		public int? MonthlyDay { get; set; }

		[JsonProperty("monthlyByWeekNumber", NullValueHandling = NullValueHandling.Ignore)]
		public int? MonthlyByWeekNumber { get; set; }

		[JsonProperty("monthlyByWeekDay", NullValueHandling = NullValueHandling.Ignore)]
		public DayOfWeek? MonthlyByWeekDay { get; set; }

		[JsonConverter(typeof(IsoDateOnlyJsonConverter))]
		[JsonProperty("yearlyDate", NullValueHandling = NullValueHandling.Ignore)]
		public DateTime? YearlyDate { get; set; }

		public PrayerSchedule Clone()
		{
			return new PrayerSchedule(this);
		}

		/// <summary>
		/// Every property is a value type or a string, so copying the members gives an independent
		/// copy.
		/// </summary>
		private PrayerSchedule(PrayerSchedule source)
		{
			this.IsEnabled = source.IsEnabled;
			this.StartDate = source.StartDate;
			this.UseStartDate = source.UseStartDate;
			this.EndDate = source.EndDate;
			this.UseEndDate = source.UseEndDate;
			this.Recurrence = source.Recurrence;
			this.Interval = source.Interval;
			this.WeeklyDays = source.WeeklyDays;
			this.MonthlyDay = source.MonthlyDay;
			this.MonthlyByWeekNumber = source.MonthlyByWeekNumber;
			this.MonthlyByWeekDay = source.MonthlyByWeekDay;
			this.YearlyDate = source.YearlyDate;
		}

		public bool IsEquivalentTo(PrayerSchedule other)
		{
			// Nullable comparisons treat two nulls as equal and null against a value as unequal.
			// DateTime equality compares ticks only, so equal ticks with a different Kind still
			// count as equal.
			return other != null
				&& other.IsEnabled == this.IsEnabled
				&& other.StartDate == this.StartDate
				&& other.UseStartDate == this.UseStartDate
				&& other.EndDate == this.EndDate
				&& other.UseEndDate == this.UseEndDate
				&& other.Recurrence == this.Recurrence
				&& other.Interval == this.Interval
				&& other.WeeklyDays == this.WeeklyDays
				&& other.MonthlyDay == this.MonthlyDay
				&& other.MonthlyByWeekNumber == this.MonthlyByWeekNumber
				&& other.MonthlyByWeekDay == this.MonthlyByWeekDay
				&& other.YearlyDate == this.YearlyDate;
		}

		public void Validate()
		{
			// A null Interval passes, while a set value must be at least 1, so 0 or -2 throws.
			if (this.Interval.HasValue && this.Interval < 1)
				throw new SyncItemException("Prayer schedule is improperly formatted: Interval has non-positive value");

			// A date is required only when its use flag is on, and start and end are never
			// compared with each other.
			if (this.UseStartDate && this.StartDate == null)
				throw new SyncItemException("Prayer schedule is improperly formatted: StartDate cannot be null if it is being used");

			if (this.UseEndDate && this.EndDate == null)
				throw new SyncItemException("Prayer schedule is improperly formatted: EndDate cannot be null if it is being used");

			// Only the chosen recurrence's own fields are checked. Daily, or any value not listed,
			// skips the switch, and fields belonging to other recurrences are ignored.
			switch (this.Recurrence)
			{
				case PrayerScheduleRecurrence.Weekly:
					if (StringUtility.IsNullOrEmpty(this.WeeklyDays))
						throw new SyncItemException("Prayer schedule is improperly formatted: Weekly days not set");
					break;

				case PrayerScheduleRecurrence.Monthly:
					// Null and out-of-range days give the same message. The range is 1 to 31, so
					// 31 passes regardless of month, while 0 or 32 throws.
					if (!this.MonthlyDay.HasValue)
					{
						throw new SyncItemException("Prayer schedule is improperly formatted: Monthly day has invalid value");
					}
					else if (this.MonthlyDay < 1 || this.MonthlyDay > 31)
					{
						throw new SyncItemException("Prayer schedule is improperly formatted: Monthly day has invalid value");
					}
					break;

				case PrayerScheduleRecurrence.MonthlyByWeek:
					// Both parts must be set and the week number must be 1 to 5, so week 6 throws
					// even when a day is set.
					if (this.MonthlyByWeekNumber == null || this.MonthlyByWeekDay == null || this.MonthlyByWeekNumber < 1 || this.MonthlyByWeekNumber > 5)
						throw new SyncItemException("Prayer schedule is improperly formatted: MonthlyByWeekNumber or MonthlyByWeekDay has invalid value");
					break;

				case PrayerScheduleRecurrence.Yearly:
					// Only the date's presence is checked.
					if (this.YearlyDate == null)
						throw new SyncItemException("Prayer schedule is improperly formatted: YearlyDate cannot be null on yearly recurrence");
					break;
			}
		}
	}
}
