/*
 * Byte-sized tag: RawPWM is 0, OSVal is 1.
 */
namespace LansaVex
{
	public enum LuminanceDataType : byte
	{
		RawPWM = 0,
		OSVal = 1,
	}
}
