/*
 * Pairs an email address with the IsValid flag inherited from ValidationDto.
 */
namespace AccountServices.Models.Accounts
{
	public class EmailValidationDto : ValidationDto
	{
		public string EmailAddress
		{
			get;
			set;
		}
	}
}
