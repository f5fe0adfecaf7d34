namespace Lorvinix.Documents.Contracts
{
    /// <summary>
    /// A document that can belong to a collection.
    /// </summary>
    public interface IHasGroup
    {
        /// <summary>
        /// The id of the collection this document is in.
        /// </summary>
        string GroupId { get; set; }
    }
}
