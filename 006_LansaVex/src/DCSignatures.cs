/*
 * Byte-sized signature values; only 0x41 and 0x42 are defined.
 */
namespace LansaVex
{
    public enum DCSignatures : byte
    {
        A = 0x41,
        B = 0x42,
    }
}
