/*
 * Names the fields of LUT and file metadata, defines byte constants for packing packet headers,
 * and declares how an extra metadata block returns its bytes.
 */
using System;

namespace Cal.CalIO
{
	public enum DV_GR_LutMetatDataParts
	{
		NAME,
		OUTPUT_COLOR_SPACE,
		DOMAIN_MIN,
		DOMAIN_MAX,
		LUT_TYPE,
		LUT_SIZE,
		LUT_TABLESIZE,
		LUT_FORMAT
	}

	public enum DV_GR_MetaData
	{
		GR_FILE_VERSION,
		TIMESTAMP,
		D_MANUFACTURER,
		D_MODEL,
		D_FIRMWARE_VER,
		D_REFERENCE_MODE,
		NO_OF_LUTS,
		T_PATTERN_SIZE,
		T_PATTERN_TYPE
	}

	internal static class DV_CONST
	{
		public const Byte PACKET_REPEAT = 3;
		public const Byte NO_MD = 0;
		public const Byte CURRENT_VERSION_NUMBER = 0;
		public const Byte METADATA_TYPE = 0;
		/// <summary>
		/// Packet types 0 to 3 exactly fill the two-bit packet-type field.
		/// </summary>
		public const Byte PACKET_TYPE_SINGLE = 0;
		public const Byte PACKET_TYPE_FIRST = 1;
		public const Byte PACKET_TYPE_INTERM = 2;
		public const Byte PACKET_TYPE_LAST = 3;
		/// <summary>
		/// Bits 0, 1-3, 4-5 and 6-7: the four masks never overlap and together sum to 255.
		/// </summary>
		public const Byte FIELD_MASK_NO_MD = 1; // b0000 0001
		public const Byte FIELD_MASK_CURRENT_VERSION_NUMBER = 14; // b0000 1110
		public const Byte FIELD_MASK_METADATA_TYPE = 48; // b0011 0000
		public const Byte FIELD_MASK_PACKET_TYPE = 192; // b1100 0000
		/// <summary>
		/// Current and affected IDs split one byte into nibbles; combined they equal
		/// FIELD_MASK_METADATA_ID.
		/// </summary>
		public const Byte FIELD_MASK_CURRENT_METADATA_ID = 15; // b0000 1111
		public const Byte FIELD_MASK_AFFECTED_METADATA_ID = 240; // b1111 0000
		public const Byte FIELD_MASK_METADATA_ID = 255; // b1111 1111
		public const Byte MAX_DM_EXT_BLOCKS = 255;
	}

	/// <summary>
	/// Interface for metadata types created beyond the standard Dolby infrastructure.  Supports additional metadata elements.
	/// </summary>
	public interface IDV_MD_Ext
	{ 
		Byte[] GetBytes();
	}
}
