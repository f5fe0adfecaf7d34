namespace Lorvinix.UserEvents.Contracts.Json
{
    /// <summary>
    /// A JSON service error DTO.
    /// </summary>
    public sealed class ServiceErrorDto
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message { get; set; }
        
        /// <summary>
        /// Gets or sets the type of the exception.
        /// </summary>
        public string ExceptionType { get; set; }
    }
}
