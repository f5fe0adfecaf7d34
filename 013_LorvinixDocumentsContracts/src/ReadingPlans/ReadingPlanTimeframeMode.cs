namespace Lorvinix.Documents.Contracts.ReadingPlans
{
    /// <summary>
    /// Represents timeframe modes.
    /// </summary>
    public enum ReadingPlanTimeframeMode
    {
        /// <summary>
        /// Represents a timeframe of one year.
        /// </summary>
        OneYear,

        /// <summary>
        /// Represents a timeframe of six months.
        /// </summary>
        SixMonths,

        /// <summary>
        /// Represents a timeframe in weeks.
        /// </summary>
        Weeks,

        /// <summary>
        /// Represents a timeframe in sessions.
        /// </summary>
        Sessions,

        /// <summary>
        /// Represents a timeframe in verses.
        /// </summary>
        Verses,

        /// <summary>
        /// Represents a timeframe with a specific end date.
        /// </summary>
        SpecificDate
    }
}
