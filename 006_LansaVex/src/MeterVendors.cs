/*
 * Members count up from zero; Unknown is 65535, outside that run.
 */
namespace LansaVex
{
	public enum MeterVendors : ushort
	{
		XRite,
		Klien,
		IXVEVO,
        SpectraCal,
		PelmeZa,
		HP,
		Unknown = ushort.MaxValue
	}
}
