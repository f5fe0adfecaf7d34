/*
 * Wraps a read-only collection of ownership claims, with no paging fields.
 */
using System.Collections.ObjectModel;

namespace AccountServices.Models.GroupOwnershipClaims
{
	public sealed class GroupOwnershipClaimCollectionDto
	{
		public ReadOnlyCollection<GroupOwnershipClaimDto> Claims
		{
			get;
			set;
		}
	}
}
