/*
 * Lists the alias shapes, with explicit values from TopLeftTriangle at zero to NoShape at six.
 */
namespace Cal.CalIO
{
    public enum AliasShape
    {
        TopLeftTriangle = 0,
        TopRightTriangle = 1,
        BottomLeftTriangle = 2,
        BottomRightTriangle = 3,
        LeftRightTrapazoid = 4,
        TopBottomTrapazoid = 5,
        NoShape = 6
    }
}
