/*
 * Email address with its kind; an unset Kind reads as 0, matching neither member.
 */
namespace AccountServices.Models.Metadata
{
	public class EmailDto
	{
		public string EmailAddress
		{
			get;
			set;
		}

		public EmailAddressKind Kind
		{
			get;
			set;
		}
	}
}
