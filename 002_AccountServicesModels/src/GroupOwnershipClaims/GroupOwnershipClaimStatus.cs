/*
 * Claim states numbered from 1; the default 0 matches none of them.
 */
namespace AccountServices.Models.GroupOwnershipClaims
{
	public enum GroupOwnershipClaimStatus
	{
		Pending = 1,
		Accepted = 2,
		Rejected = 3
	}
}
