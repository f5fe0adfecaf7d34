namespace Lorvinix.Documents.Contracts.NotesDocs
{
    /// <summary>
    /// The shape of the indicator (for text ranges)
    /// </summary>
    public enum NotesItemIndicatorKind
    {
        /// <summary>
        /// Box shape
        /// </summary>
        Box,

        /// <summary>
        /// Exclamation point shape
        /// </summary>
        Exclamation,

        /// <summary>
        /// X shape
        /// </summary>
        X,

        /// <summary>
        /// Question mark shape
        /// </summary>
        Question,

        /// <summary>
        /// Circle shape
        /// </summary>
        Circle,

        /// <summary>
        /// Triangle shape
        /// </summary>
        Triangle,

        /// <summary>
        /// Star shape
        /// </summary>
        Star,

        /// <summary>
        /// Hidden shape
        /// </summary>
        Hidden
    }
}
