/*
 * Two visibility values; Everyone is implicitly 0 and Limited is 1.
 */
namespace AccountServices.Models.Users
{
	public enum MyTorbevexPostVisibility
	{
		Everyone,
		Limited = 1
	}
}
