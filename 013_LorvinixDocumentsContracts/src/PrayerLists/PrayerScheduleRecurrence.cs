namespace Lorvinix.Documents.Contracts.PrayerLists
{
    /// <summary>
    /// Recurrence types that will occur.
    /// </summary>
    public enum PrayerScheduleRecurrence
    {
        /// <summary>
        /// The occurrence will repeat every set number of days.
        /// </summary>
        Daily,

        /// <summary>
        /// The occurrence will repeat every set number of weeks.
        /// </summary>
        Weekly,

        /// <summary>
        /// The occurrence will repeat every set number of months.
        /// </summary>
        Monthly,

        /// <summary>
        /// The occurrence will repeat every set number of months on the same week of the month.
        /// For example, the third Friday of every 2nd month.
        /// </summary>
        MonthlyByWeek,

        /// <summary>
        /// The occurrence will repeat every set number of years.
        /// </summary>
        Yearly
    }
}
