/*
 * Represents an account as a user or a group reference, tagged with an AccountType value; the
 * three properties are set independently.
 */
using AccountServices.Models.Groups;
using AccountServices.Models.Users;

namespace AccountServices.Models.Accounts
{
	public class AccountDto
	{
		public AccountType AccountType
		{
			get;
			set;
		}

		public UserDto User
		{
			get;
			set;
		}

		public GroupDto Group
		{
			get;
			set;
		}
	}
}
