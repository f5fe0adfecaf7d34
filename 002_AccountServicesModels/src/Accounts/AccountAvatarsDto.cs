/*
 * Holds two avatar image URLs for an account, a regular one and a large one.
 */
namespace AccountServices.Models.Accounts
{
	public class AccountAvatarsDto
	{
		public string AvatarUrl
		{
			get;
			set;
		}

		public string AvatarUrlLarge
		{
			get;
			set;
		}
	}
}
