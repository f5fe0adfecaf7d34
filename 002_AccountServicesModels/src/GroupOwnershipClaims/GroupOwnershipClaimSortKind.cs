/*
 * Sort options mixing direction and key; values run 0 to 3 in declaration order.
 */
namespace AccountServices.Models.GroupOwnershipClaims
{
	public enum GroupOwnershipClaimSortKind
	{
		Ascending,
		Descending,
		Group,
		User
	}
}
