/*
 * Holds a course number as a string, not an integer.
 */
namespace AccountServices.Models.Metadata
{
	public sealed class CourseNumberDto
	{
		public string Number
		{
			get;
			set;
		}
	}
}
