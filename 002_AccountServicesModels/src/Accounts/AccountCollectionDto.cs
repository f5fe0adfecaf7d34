/*
 * Carries one page of accounts as a read-only collection; Offset, Limit and Total are nullable, so
 * each may be absent.
 */
using System.Collections.ObjectModel;

namespace AccountServices.Models.Accounts
{
	public sealed class AccountCollectionDto
	{
		public ReadOnlyCollection<AccountDto> Accounts
		{
			get;
			set;
		}

		public int? Offset
		{
			get;
			set;
		}

		public int? Limit
		{
			get;
			set;
		}

		public int? Total
		{
			get;
			set;
		}
	}
}
