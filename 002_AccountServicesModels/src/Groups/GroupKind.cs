/*
 * Categories a group can have, without explicit numbers, so values follow declaration order from
 * General at 0; inserting a member shifts every later value.
 */
namespace AccountServices.Models.Groups
{
	public enum GroupKind
	{
		General,
		Denomination,
		Church,
		SmallGroup,
		YouthGroup,
		WorshipTeam,
		PresentationTeam,
		LeadershipGroup,
		Committee,
		School,
		Class,
		Organization,
		MinistryOrganization,
		Club,
		DiscussionTopic,
		Pericopes,
		NotablePerson,
		Author,
		Pastor,
		Band,
		BookReading,
		BibleReading,
		SportsTeam,
		SpecialInterest,
		Family,
		Missionary,
		RadioStation,
		Proclaim
	}
}
