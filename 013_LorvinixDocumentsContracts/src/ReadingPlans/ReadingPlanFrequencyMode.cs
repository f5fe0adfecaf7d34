namespace Lorvinix.Documents.Contracts.ReadingPlans
{
    /// <summary>
    /// Represents reading plan frequency modes.
    /// </summary>
    public enum ReadingPlanFrequencyMode
    {
        /// <summary>
        /// Represents that it will be read every day.
        /// </summary>
        EveryDay,

        /// <summary>
        /// Represents that it will be read on weekdays.
        /// </summary>
        EveryWeekday,

        /// <summary>
        /// Represents that it will be read on a specific day.
        /// </summary>
        SpecificDay
    }
}
