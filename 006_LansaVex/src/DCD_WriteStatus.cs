/*
 * Read and write status codes: Success is 0, Read_Checksum 1 through Write_EEPROM 8.
 */
namespace LansaVex
{
	public enum DCD_WriteStatus : ushort
	{
		Success = 0,
		Read_Checksum,
		Read_EEPROM,
		Read_Reload,
		Write_Missing,
		Write_TooLarge,
		Write_Sig,
		Write_Checksum,
		Write_EEPROM,
		Status_NotSet = ushort.MaxValue
	}
}
