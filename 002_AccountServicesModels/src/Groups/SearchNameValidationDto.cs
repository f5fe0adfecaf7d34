/*
 * Adds the checked search name and an optional current account id to ValidationDto's IsValid flag.
 */
using AccountServices.Models.Accounts;

namespace AccountServices.Models.Groups
{
	public sealed class SearchNameValidationDto : ValidationDto
	{
		public string SearchName
		{
			get;
			set;
		}

		public int? CurrentAccountId
		{
			get;
			set;
		}
	}
}
