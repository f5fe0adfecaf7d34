/*
 * Numbered from 1, so the default value 0 matches no named member.
 */
namespace AccountServices.Models.GroupOwnershipClaims
{
	public enum GroupOwnershipClaimRelationshipKind
	{
		OfficialRepresentative = 1,
		SubjectExpert = 2,
		Other = 3
	}
}
