/*
 * Records a user's claim on a group; every field is nullable or a reference, and ClaimId is a long
 * while GroupId and UserId are ints.
 */
namespace AccountServices.Models.GroupOwnershipClaims
{
	public sealed class GroupOwnershipClaimDto
	{
		public long? ClaimId
		{
			get;
			set;
		}

		public int? GroupId
		{
			get;
			set;
		}

		public int? UserId
		{
			get;
			set;
		}

		public GroupOwnershipClaimRelationshipKind? RelationshipKind
		{
			get;
			set;
		}

		public string ContactInfo
		{
			get;
			set;
		}

		public GroupOwnershipClaimStatus? Status
		{
			get;
			set;
		}

		public string Storefront
		{
			get;
			set;
		}
	}
}
