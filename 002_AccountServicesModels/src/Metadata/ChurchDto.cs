/*
 * Metadata payload holding only a church name string.
 */
namespace AccountServices.Models.Metadata
{
	public sealed class ChurchDto
	{
		public string Name
		{
			get;
			set;
		}
	}
}
