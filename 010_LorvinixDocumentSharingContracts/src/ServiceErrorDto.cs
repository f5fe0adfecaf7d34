/*
 * Carries an error message and an exception type as plain strings without JSON attributes, so
 * serializer settings decide their key names.
 */
namespace Lorvinix.DocumentSharing.Contracts
{
    public class ServiceErrorDto
    {
        public string Message { get; set; }

        public string ExceptionType { get; set; }
    }
}
