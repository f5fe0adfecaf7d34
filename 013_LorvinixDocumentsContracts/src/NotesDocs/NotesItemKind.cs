namespace Lorvinix.Documents.Contracts.NotesDocs
{
    /// <summary>
    /// The kind of notes, autonotes, or to-do item
    /// </summary>
    public enum NotesItemKind
    {
        /// <summary>
        /// No notes item kind has been assigned - this value is not used when persisting data
        /// </summary>
        None,

        /// <summary>
        /// Unattached
        /// </summary>
        Unattached,

        /// <summary>
        /// Reference
        /// </summary>
        Reference,

        /// <summary>
        /// Headword
        /// </summary>
        Headword,

        /// <summary>
        /// Text range
        /// </summary>
        TextRange
    }
}
