/*
 * One-member byte enum; xyY is zero, its default value.
 */
namespace LansaVex
{
    public enum FactoryCalCS : byte
    {
        xyY = 0,
    }
}
