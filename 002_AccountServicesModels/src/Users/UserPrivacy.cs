/*
 * Privacy levels 0 to 3; Me, at 0, is the default.
 */
namespace AccountServices.Models.Users
{
	public enum UserPrivacy
	{
		Me,
		GroupClosed,
		GroupAll,
		Everyone
	}
}
