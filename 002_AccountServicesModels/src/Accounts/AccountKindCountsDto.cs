/*
 * Holds two non-nullable counts, one of users and one of groups.
 */
namespace AccountServices.Models.Accounts
{
	public sealed class AccountKindCountsDto
	{
		public int UserCount
		{
			get;
			set;
		}

		public int GroupCount
		{
			get;
			set;
		}
	}
}
