/*
 * Holds raw and processed forms of a description as separate strings.
 */
namespace AccountServices.Models.Users
{
	public sealed class FullDescriptionDto
	{
		public string RawDescription
		{
			get;
			set;
		}

		public string Description
		{
			get;
			set;
		}
	}
}
