/*
 * Carries an error's message and exception type name as plain strings.
 */
namespace Lorvinix.Documents.Contracts
{
	public class ServiceErrorInfo
	{
		public string Message { get; set; }
		public string ExceptionType { get; set; }
	}
}
