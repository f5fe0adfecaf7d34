/*
 * Constant naming a custom HTTP header for the referral source.
 */
namespace AccountServices.Models
{
	public static class ReferralSource
	{
		public const string ReferralSourceHeader = "X-LorvinixReferralSource";
	}
}
