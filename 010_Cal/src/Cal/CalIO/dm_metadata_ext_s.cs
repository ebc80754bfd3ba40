/*
 * Builds one metadata extension block as bytes: a four-byte length, a level byte, then the
 * payload's own bytes. SetData fills the header from the payload and must run before GetBytes,
 * which reads extData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Cal.CalIO
{
	public struct dm_metadata_ext_s
	{
		public byte ext_block_length_byte3;
		public byte ext_block_length_byte2;
		public byte ext_block_length_byte1;
		public byte ext_block_length_byte0;
		public byte ext_block_level;
		public IDV_MD_Ext extData;

		public void SetData(IDV_MD_Ext data)
		{
			// The length is the marshaled size of the payload's runtime type.
			uint size = (uint)Marshal.SizeOf((Type)data.GetType());

			// Only these four types set a level; any other type leaves ext_block_level as it was.
			if (data.GetType() == typeof(DV_Metadata_Ext_level_1)) ext_block_level = 1;
			else if (data.GetType() == typeof(DV_Metadata_Ext_level_2)) ext_block_level = 2;
			else if (data.GetType() == typeof(DV_Metadata_Ext_level_4)) ext_block_level = 4;
			else if (data.GetType() == typeof(DV_Metadata_Ext_level_5)) ext_block_level = 5;

			extData = data;

			// Big-endian split, high byte first: a size of 0x1C gives 00 00 00 1C.
			ext_block_length_byte3 = (byte)((size >> 24) & 0xFF);
			ext_block_length_byte2 = (byte)((size >> 16) & 0xFF);
			ext_block_length_byte1 = (byte)((size >> 8) & 0xFF);
			ext_block_length_byte0 = (byte)((size >> 0) & 0xFF);
		}

		public byte[] GetBytes()
		{
			var list = new List<byte>
			{
				ext_block_length_byte3,
				ext_block_length_byte2,
				ext_block_length_byte1,
				ext_block_length_byte0,
				ext_block_level
			};
			list.AddRange(extData.GetBytes());

			return list.ToArray();
		}
	}
}
