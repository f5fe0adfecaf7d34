/*
 * Personal is 1 and Work follows as 2; 0 is unnamed.
 */
namespace AccountServices.Models.Metadata
{
	public enum EmailAddressKind
	{
		Personal = 1,
		Work
	}
}
