/*
 * Holds a location title and a free-text address string.
 */
namespace AccountServices.Models.Metadata
{
	public sealed class LocationDto
	{
		public string Title
		{
			get;
			set;
		}

		public string Address
		{
			get;
			set;
		}
	}
}
