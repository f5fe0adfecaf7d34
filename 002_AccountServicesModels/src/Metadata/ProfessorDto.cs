/*
 * Metadata payload holding a professor's name as one string.
 */
namespace AccountServices.Models.Metadata
{
	public sealed class ProfessorDto
	{
		public string Name
		{
			get;
			set;
		}
	}
}
