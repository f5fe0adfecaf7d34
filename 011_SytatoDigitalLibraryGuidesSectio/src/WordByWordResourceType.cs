namespace Sytato.DigitalLibrary.Guides.Sections
{
    /// <summary>
    /// Which source a word-by-word section draws from: the resource itself or its reverse
    /// interlinear.
    /// </summary>
    public enum WordByWordResourceType
    {
        /// <summary>
        /// Indicates StandardResource word by word will be used
        /// </summary>
        StandardResource,
        /// <summary>
        /// Indicates Reverse word by word will be used
        /// </summary>
        ReverseInterlinearResource
    }
}
