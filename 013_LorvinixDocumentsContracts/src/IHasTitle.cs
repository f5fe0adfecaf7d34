namespace Lorvinix.Documents.Contracts
{
    /// <summary>
    /// A document that has a title.
    /// </summary>
    public interface IHasTitle
    {
        /// <summary>
        /// The title of the document.
        /// </summary>
        string Title { get; set; }
    }
}
