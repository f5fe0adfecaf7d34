using System;

namespace Lorvinix.Documents.Contracts.ReadingPlans
{
    /// <summary>
    /// Represents reading plan frequency days.
    /// </summary>
    [Flags]
    public enum ReadingPlanFrequencyDays
    {
        /// <summary>
        /// No day.
        /// </summary>
        None        = 0,

        /// <summary>
        /// Represents Sunday.
        /// </summary>
        Sunday      = 1 << (int) DayOfWeek.Sunday,

        /// <summary>
        /// Represents Monday.
        /// </summary>
        Monday      = 1 << (int) DayOfWeek.Monday,

        /// <summary>
        /// Represents Tuesday.
        /// </summary>
        Tuesday     = 1 << (int) DayOfWeek.Tuesday,

        /// <summary>
        /// Represents Wednesday.
        /// </summary>
        Wednesday   = 1 << (int) DayOfWeek.Wednesday,

        /// <summary>
        /// Represents Thursday.
        /// </summary>
        Thursday    = 1 << (int) DayOfWeek.Thursday,

        /// <summary>
        /// Represents Friday.
        /// </summary>
        Friday      = 1 << (int) DayOfWeek.Friday,

        /// <summary>
        /// Represents Saturday.
        /// </summary>
        Saturday    = 1 << (int) DayOfWeek.Saturday
    }
}
