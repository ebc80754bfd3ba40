namespace Valmenex.LorneBex
{
	/// <summary>
	/// The CRC of the metadata packets: CRC-32/MPEG-2 (polynomial 0x04C11DB7, most significant
	/// bit first, no final XOR). The register starts at the complement of crc, so 0 starts a new
	/// CRC.
	/// </summary>
	static class DolbyCRC32
	{
		private const uint Polynomial = 0x04C11DB7;

		public static uint crc32(uint crc, byte[] buffer, int length)
		{
			uint register = ~crc;
			for (int i = 0; i < length; i++)
			{
				register ^= (uint)buffer[i] << 24;
				for (int bit = 0; bit < 8; bit++)
				{
					register = (register & 0x80000000) != 0 ? (register << 1) ^ Polynomial : register << 1;
				}
			}
			return register;
		}
	}
}
