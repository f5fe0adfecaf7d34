/*
 * Handle on a service; an unset Service reads as None, value 0.
 */
namespace AccountServices.Models.Metadata
{
	public sealed class SocialNetworkDto
	{
		public string Handle
		{
			get;
			set;
		}

		public SocialNetworkService Service
		{
			get;
			set;
		}
	}
}
