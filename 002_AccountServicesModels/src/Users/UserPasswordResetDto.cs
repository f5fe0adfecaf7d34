/*
 * Carries old, new and confirmation passwords as three plain strings; nothing here compares them.
 */
namespace AccountServices.Models.Users
{
	public sealed class UserPasswordResetDto
	{
		public string OldPassword 
		{
			get;
			set;
		}

		public string NewPassword 
		{
			get;
			set;
		}

		public string ConfirmNewPassword 
		{
			get;
			set;
		}
    }
}
