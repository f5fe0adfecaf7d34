/*
 * Adds a UserErrorCode to ServiceError's message and exception type.
 */
namespace AccountServices.Models.Users
{
	public class UserError : ServiceError
	{
		public UserErrorCode UserErrorCode
		{
			get;
			set;
		}
	}
}
