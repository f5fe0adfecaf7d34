/*
 * Error payload with a message and the exception type name as a string.
 */
namespace AccountServices.Models
{
	public class ServiceError
	{
		public string Message
		{
			get;
			set;
		}

		public string ExceptionType
		{
			get;
			set;
		}
	}
}
