namespace Lorvinix.Documents.Contracts.NotesDocs
{
    /// <summary>
    /// The kind of markup (for text ranges)
    /// </summary>
    public enum NotesItemMarkupKind
    {
        /// <summary>
        /// Highlight
        /// </summary>
        Highlight,

        /// <summary>
        /// Glow
        /// </summary>
        Glow,

        /// <summary>
        /// Underline
        /// </summary>
        Underline,

        /// <summary>
        /// Double underline
        /// </summary>
        DoubleUnderline,

        /// <summary>
        /// Custom highlight
        /// </summary>
        Custom,

        /// <summary>
        /// No markup
        /// </summary>
        None
    }
}
