/*
 * Declares shared value types: rounding modes, an internal RGB level payload with a bit-depth flag
 * and window size, and numeric display control codes.
 */
namespace IxnoVel
{
    using CalAppPlatform;

    public enum RoundBitType
    {
        Round, Floor, Cieling, RoundToEven, RoundOn10Bit
    }

    /// <summary>
    /// Internal, so only code in this assembly can use it.
    /// </summary>
    internal struct CommandRGBData
    {
        public int redLevel, greenLevel, blueLevel;
        public bool isTenBit;
        public int windowSize;
    }

    public enum DDC_Control_Codes
    {
        Backlight = 0x13
    }

    /// <summary>
    /// Monitor controls by their MCCS control code.
    /// </summary>
    public enum AdvancedControlType
    {
        Brightness = 0x10
    }
}
