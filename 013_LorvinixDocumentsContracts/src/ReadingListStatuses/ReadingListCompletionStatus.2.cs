namespace Lorvinix.Documents.Contracts.ReadingListStatuses
{
    /// <summary>
    /// The possible completion states for a reading list
    /// </summary>
    public enum ReadingListCompletionStatus
    {
        /// <summary>
        /// Default completion status
        /// </summary>
        None,

        /// <summary>
        /// Open
        /// </summary>
        Open,
        
        /// <summary>
        /// Finished
        /// </summary>
        Finished,
    }
}
