/*
 * Holds a school name and a free-text address string.
 */
namespace AccountServices.Models.Metadata
{
	public sealed class SchoolDto
	{
		public string Name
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
