/*
 * Metadata payload holding a sport title string.
 */
namespace AccountServices.Models.Metadata
{
	public sealed class SportDto
	{
		public string Title
		{
			get;
			set;
		}
	}
}
