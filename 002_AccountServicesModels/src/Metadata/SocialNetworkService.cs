/*
 * Services with None at 0 as default; not a flags enum.
 */
namespace AccountServices.Models.Metadata
{
	public enum SocialNetworkService
	{
		None = 0,
		Twitter = 1
	}
}
