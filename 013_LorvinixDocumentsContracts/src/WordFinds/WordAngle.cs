/*
 * Eight directions in 45-degree steps; each member's numeric value equals its angle in degrees, so
 * a cast to int yields 0 through 315.
 */
namespace Lorvinix.Documents.Contracts.WordFinds
{
    public enum WordAngle
    {
        Zero = 0,
        FortyFive = 45,
        Ninety = 90,
        OneHundredThirtyFive = 135,
        OneHundredEighty = 180,
        TwoHundredTwentyFive = 225,
        TwoHundredSeventy = 270,
        ThreeHundredFifteen = 315,
    }
}
