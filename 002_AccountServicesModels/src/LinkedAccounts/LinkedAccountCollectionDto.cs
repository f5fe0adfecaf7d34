/*
 * Wraps a read-only collection of LinkedAccountDto items without paging fields.
 */
using System.Collections.ObjectModel;

namespace AccountServices.Models.LinkedAccounts
{
	public sealed class LinkedAccountCollectionDto
	{
		public ReadOnlyCollection<LinkedAccountDto> LinkedAccounts
		{
			get;
			set;
		}
	}
}
