/*
 * Auto-numbered from zero (D3_OEM 0, Simulated 6); Unknown is 65535.
 */
namespace LansaVex
{
	public enum DeviceIDs : ushort
	{
		D3_OEM,
		D3_Retail,
		D3_HP,
		C6,
		K10,
        AMS,
        Simulated,
		Unknown = ushort.MaxValue
	}
}
