namespace Lorvinix.Documents.Contracts.ResourceLists
{
    /*
        The underlying value of this enum is stable, and as far as I know it has been stable across different implementations 
        and versions. Unfortunately, some client code may rely on the value of this enum to be a specific number. In cases where 
        this enum is used in a way that prevents the contract from being updated in a backwards compatible way, I suggest using a 
        different enum and a switch statement with error cases for default statements.
     */

    /// <summary>
    /// The conceptual classification that LRL uses to categorize LeftsideResults.
    /// </summary>
    public enum ResourceListKind
    {
        /// <summary>
        /// All
        /// </summary>
        All = 0,

        /// <summary>
        /// By Data Type
        /// </summary>
        ByDataType = 1,

        /// <summary>
        /// Collection
        /// </summary>
        Collection = 2,

        /// <summary>
        /// Composite
        /// </summary>
        Composite = 3,

        /// <summary>
        /// Grouped Text
        /// </summary>
        GroupedText = 4,

        /// <summary>
        /// Multiple
        /// </summary>
        Multiple = 5,

        /// <summary>
        /// My Content
        /// </summary>
        MyContent = 6,

        /// <summary>
        /// Open
        /// </summary>
        Open = 7,

        /// <summary>
        /// Single
        /// </summary>
        Single = 8,

        /// <summary>
        /// Top
        /// </summary>
        Top = 9,
    }
}
