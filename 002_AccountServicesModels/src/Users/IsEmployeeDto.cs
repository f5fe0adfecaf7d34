/*
 * Wraps a single IsEmployee boolean, which is false when unset.
 */
namespace AccountServices.Models.Users
{
	public sealed class IsEmployeeDto
	{
		public bool IsEmployee
		{
			get;
			set;
		}
	}
}
