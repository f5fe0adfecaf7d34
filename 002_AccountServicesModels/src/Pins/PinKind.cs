/*
 * Group is the only kind and equals 2; the default 0 is unnamed.
 */
namespace AccountServices.Models.Pins
{
	public enum PinKind
	{
		Group = 2
	}
}
