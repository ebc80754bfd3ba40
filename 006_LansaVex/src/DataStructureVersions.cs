/*
 * Byte version tags with explicit values; a cast byte between 0x13 and 0x30 matches no member.
 */
namespace LansaVex
{
    public enum DataStructureVersions : byte
    {
        Version1Revision0 = 0x10,
        TelsalorVersion1 = 0x11,
        Version2Revision0 = 0x12,
        Version2Revision0AMS = 0x13,

        Version3Revision0 = 0x30,
        Version3Revision1 = 0x31,
        Version3Revision1AMS = 0x32
    }
}
