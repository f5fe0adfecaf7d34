/*
 * Lists the two display dimension choices, TwoD and ThreeD.
 */
namespace Sytato.DigitalLibrary.Guides.Sections
{
    public enum DisplayDimensions
    {
        TwoD,
        ThreeD
    }
}
