/*
 * Pairs a required integer id with a LinkedAccountKind.
 */
namespace AccountServices.Models.LinkedAccounts
{
	public sealed class LinkedAccountDto
	{
		public int Id
		{
			get;
			set;
		}

		public LinkedAccountKind Kind
		{
			get;
			set;
		}
	}
}
