/*
 * Group visibility levels; Open is 0 and so the default value.
 */
namespace AccountServices.Models.Groups
{
	public enum Privacy
	{
		Open,
		Closed,
		Secret
	}
}
