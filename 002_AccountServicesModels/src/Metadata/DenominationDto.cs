/*
 * Metadata payload holding a denomination title string.
 */
namespace AccountServices.Models.Metadata
{
	public sealed class DenominationDto
	{
		public string Title
		{
			get;
			set;
		}
	}
}
