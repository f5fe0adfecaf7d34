/*
 * User is 0 and the default; Group is 1.
 */
namespace AccountServices.Models.Users
{
	public enum AccountType
	{
		User,
		Group
	}
}
