/*
 * Base type carrying one IsValid flag, extended by the email, token and search-name validation
 * types.
 */
namespace AccountServices.Models.Accounts
{
	public class ValidationDto
	{
		public bool IsValid
		{
			get;
			set;
		}
	}
}
