/*
 * Embeds metadata into a 12-bit pixel buffer. dv_md_over_hdmi_tx_init must run first; it fills the
 * context with fixed scramble bit ranges, a 4096-byte interval and the frame size.
 * ProccessPixelBuffer then splits the metadata into position-marked, CRC-checked packets and
 * writes each one packet_repeat times into consecutive 4096-byte spans. Each packet bit goes into
 * bit 0 of every fourth byte, XORed with the parity of selected bits of that four-byte group. The
 * context carries the packets from packetize_metadata to the scrambling step.
 */
using System;
using System.Collections.Generic;

namespace Valmenex.LorneBex
{
	static class ScrambleMetadata
	{
		// SDK API version
		private const byte MD_OVER_HDMI_TX_API_VERSION_MAJOR = 0;
		private const byte MD_OVER_HDMI_TX_API_VERSION_MINOR = 1;
		private const byte MD_OVER_HDMI_TX_API_VERSION_PATCH = 0;  // Last known version - 0.1.0
		/// <summary>
		/// Returns the parity of bits start through end inclusive: 0xB2 with start 1 and end 7
		/// holds four set bits, giving 0.
		/// </summary>
		private static byte xor_byte_bits(byte in_byte, int start, int end)
		{
			int x;
			byte result = 0;

			in_byte >>= start;
			for (x = start; x <= end; x++)
			{
				result ^= (byte)(in_byte & 1);
				in_byte >>= 1;
			}
			return result;
		}

		/// <summary>
		/// Reads most significant bit first: it returns bit cur_pos, steps down to bit 0, then
		/// wraps to bit 7 of the next byte, so callers start cur_pos at 7.
		/// </summary>
		private static byte get_next_bit_rev(IList<byte> byteBuffer, ref int cur_bytePos, ref int cur_pos)
		{
			byte cur_bit = (byte)((byteBuffer[cur_bytePos] >> cur_pos) & 1);

			if (cur_pos > 0)
			{
				cur_pos--;
			}
			else
			{
				cur_pos = 7; // bits per byte
				cur_bytePos++;
			}

			return cur_bit;
		}

		/// <summary>
		/// Shifts a copy of the mask until its lowest set bit reaches bit 0, then shifts the value
		/// up by that count: mask 0xC0 with value 3 shifts by 6 and writes 0xC0. The mask must be
		/// nonzero or the search never ends, and the value must fit the field because bits_set ORs
		/// it in unmasked.
		/// </summary>
		private static void set_byte_field(ref byte meta_byte, byte field_value, byte field_mask)
		{
			byte field_shift = 0;
			byte mask = field_mask;
			bool is_zero = ((mask & 1) != 0);

			while (!is_zero)
			{
				mask >>= 1;
				field_shift++;
				is_zero = ((mask & 1) != 0);
			}
			meta_byte = bits_set(meta_byte, field_mask, (byte)(field_value << field_shift));
		}

		private static byte bits_set(byte c, byte mask, byte shifted_bits)
		{
			return (byte)((shifted_bits | (c & ~mask)));
		}

		/// <summary>
		/// Examples: length 100 gives 1 packet with last length 100. Length 240 leaves 121 after
		/// the first 119; that is not above 121, so 2 packets, last 121. Length 300 leaves 181,
		/// then 60: 3 packets, last 60. Zero returns 0 and leaves last_packet_len unchanged.
		/// </summary>
		private static uint get_num_packets(ushort metadata_len, ref uint last_packet_len)
		{
			uint num_packets = 1;
			uint metadata_len_left = metadata_len;

			if (metadata_len == 0)
			{
				return 0;
			}
			// First packet metadata field is 119 bytes long
			if (metadata_len_left > 119)
			{     // 		FIRST_MAX_BODY_BYTES = 119 
				metadata_len_left -= 119;

				//  First metadata packet - 117bytes + 2bytes metadata size
				//  Following metadata packet - 121bytes (no external size field)
				while (metadata_len_left > 121)
				{      // FOLLOW_ON_MAX_BODY_BYTES = 121
					metadata_len_left -= 121;
					num_packets++;
				}
				if (metadata_len_left > 0)
				{
					num_packets++;
				}
			}
			last_packet_len = metadata_len_left;
			return num_packets;
		}

		// Input metadata buffer was defined in terms of pixel buffer bitdepth
		// Double check input metadata buffer bitdepth match with pixel buffer is necessary
		private static int upconvert_image_bit_depth_to_12(dv_md_over_hdmi_tx_ctx_t ctx, IList<ushort> pixel_data)
		{
			// Modifies pixel_data in place and returns 0 in every case; a 10-bit 0x3FF becomes
			// 0xFFC.
			byte shift_count = (byte)(12 - ctx.bitdepth);
			for (int i = 0; i < pixel_data.Count; i++)
			{
				pixel_data[i] <<= shift_count;
			}

			return 0;
		}


		private static void packetize_metadata(dv_md_over_hdmi_tx_ctx_t ctx, byte[] p_metadata)
		{
			var meta_packet = default(EDRMetaDataPacket);
			uint packet_index;
			var num_packets = (ushort)1;
			var last_pkt_len = 0u;
			uint meta_pos = 0;
			uint crc;
			var md_id = p_metadata[0];
			var metadata_length = (ushort)p_metadata.Length;

			// The count fixes the array size. Slot 0 gets the first-packet body type and every
			// other slot the following-packet type, which the casts below depend on.
			num_packets = (ushort)get_num_packets(metadata_length, ref last_pkt_len);
			ctx.num_packets = num_packets;

			ctx.metadata_packets = new EDRMetaDataPacket[num_packets];

			ctx.metadata_packets[0].metadata = new FirstPacketBody();

			for (int i = 1; i < num_packets; i++)
			{
				ctx.metadata_packets[i].metadata = new FollowingPacketBody();
			}

			packet_index = 0;
			meta_pos = 0;

			// Copy metadata fields onto appropriate packet header fields
			// Construct First Metadata packet
			meta_packet = ctx.metadata_packets[packet_index++];

			set_byte_field(ref meta_packet.header0, 0, 0X01);			//set lut_format to 0
			set_byte_field(ref meta_packet.header0, 0x00, 0X0E);		//set content_type to 0
			set_byte_field(ref meta_packet.header0, 0x00, 0X30);		//set dm_filter to 0
			// The two bits under 0xC0 give the packet's position: 0 for a lone packet, 1 for the
			// first of several, 2 for a middle packet, 3 for the last.
			set_byte_field(ref meta_packet.header0, (byte)((num_packets != 1) ? 1 : 0), 0xC0);   // first_meta
			set_byte_field(ref meta_packet.header1, (byte)(md_id), 0xFF);    // md_id

			((FirstPacketBody)meta_packet.metadata).metadata_length_hi = (byte)((metadata_length & 0xFF00) >> 8);
			((FirstPacketBody)meta_packet.metadata).metadata_length_lo = (byte)(metadata_length & 0x00FF);

			// Add the packet body
			ushort copy_length = (ushort)((num_packets == 1) ? last_pkt_len : FIRST_METADATA_PKT_SZ);
			// Only the first packet holds the total length, high byte first. A lone packet copies
			// the whole buffer as last_pkt_len; otherwise the first packet takes 119 bytes.
			Array.Copy(p_metadata, (long)meta_pos, ((FirstPacketBody)meta_packet.metadata).metadata_body, 0, copy_length);
			meta_pos += copy_length;

			// The CRC covers the first 124 serialized bytes and is computed after the header and
			// body are set. It is stored low byte first in crc0 to crc3, and the packet is then
			// written back to its slot.
			crc = DolbyCRC32.crc32(0, meta_packet.GetBytes(), 124);
			meta_packet.crc0 = (byte)((crc & 0xFF));
			meta_packet.crc1 = (byte)((crc & 0xFF00) >> 8);
			meta_packet.crc2 = (byte)((crc & 0x00FF0000) >> 16);
			meta_packet.crc3 = (byte)((crc & 0xFF000000) >> 24);

			ctx.metadata_packets[packet_index - 1] = meta_packet;
			// With 3 packets this leaves 2: the loop builds one middle packet and drops the count
			// to 1, then the last block builds the third. With 1 packet it reaches 0 and neither
			// runs.
			num_packets--;  // We've added the first packet

			// Construct Following Metadata packets
			while (num_packets > 1)
			{

				meta_packet = ctx.metadata_packets[packet_index++];

				set_byte_field(ref meta_packet.header0, 0x00, 0X01);    // lut_format
				set_byte_field(ref meta_packet.header0, 0x00, 0X0E);    // content_type
				set_byte_field(ref meta_packet.header0, 0x00, 0X30);    // dm_filter
				set_byte_field(ref meta_packet.header0, 2, 0xC0);
				set_byte_field(ref meta_packet.header1, (byte)md_id, 0xFF);    // md_id

				copy_length = 121;
				Array.Copy(p_metadata, (long)meta_pos, ((FollowingPacketBody)meta_packet.metadata).metadata_body, 0, copy_length);
				meta_pos += copy_length;

				crc = DolbyCRC32.crc32(0U, meta_packet.GetBytes(), 124);
				meta_packet.crc0 = (byte)((crc & 0xFF));
				meta_packet.crc1 = (byte)((crc & 0xFF00) >> 8);
				meta_packet.crc2 = (byte)((crc & 0x00FF0000) >> 16);
				meta_packet.crc3 = (byte)((crc & 0xFF000000) >> 24);

				ctx.metadata_packets[packet_index - 1] = meta_packet;
				num_packets--;
			}

			// Construct Last Metadata packet
			if (num_packets == 1)
			{

				meta_packet = ctx.metadata_packets[packet_index++];

				set_byte_field(ref meta_packet.header0, 0x00, 0X01);    // lut_format
				set_byte_field(ref meta_packet.header0, 0x00, 0X0E);    // content_type
				set_byte_field(ref meta_packet.header0, 0x00, 0X30);    // dm_filter
				set_byte_field(ref meta_packet.header0, 0x03, 0xC0);
				set_byte_field(ref meta_packet.header1, (byte)md_id, 0xFF);    // md_id

				Array.Copy(p_metadata, meta_pos, ((FollowingPacketBody)meta_packet.metadata).metadata_body, 0, last_pkt_len);
				meta_pos += last_pkt_len;

				crc = DolbyCRC32.crc32(0U, meta_packet.GetBytes(), 124);
				meta_packet.crc0 = (byte)(crc & 0xFF);
				meta_packet.crc1 = (byte)((crc & 0xFF00) >> 8);
				meta_packet.crc2 = (byte)((crc & 0x00FF0000) >> 16);
				meta_packet.crc3 = (byte)((crc & 0xFF000000) >> 24);
				ctx.metadata_packets[packet_index - 1] = meta_packet;

				num_packets--;
			}
		}

		// Places the bits of one metadata packet into the LSB of every 4th byte of the pixel buffer,
		// scrambled with the xor of selected bits of those 4 bytes.
		private static void scramble_metadata(IList<byte> pixel_buf, int pixelBufferBaseIdx, EDRMetaDataPacket metadata_packet, dv_md_over_hdmi_tx_ctx_t ctx)
		{
			// Its 1024 iterations read 1024 bits, so the serialized packet must hold at least 128
			// bytes. They touch 1024 groups of 4 bytes, which is 4096 bytes, matching the interval
			// set in init.
			var p_metadata = metadata_packet.GetBytes();
			int metadata_pos = 0;
			int output_pos = pixelBufferBaseIdx;
			int meta_bit_pos = 7;

			byte xor_result = 0;
			byte lsb = 0;

			for (int i = 1024; i > 0; i--)
			{
				// xor the scramble bit ranges of the given 4 bytes of the pixel buf.
				xor_result = xor_byte_bits(pixel_buf[output_pos], ctx.scramble_bit_start0, ctx.scramble_bit_end0);
				xor_result ^= xor_byte_bits(pixel_buf[output_pos + 1], ctx.scramble_bit_start1, ctx.scramble_bit_end1);
				xor_result ^= xor_byte_bits(pixel_buf[output_pos + 2], ctx.scramble_bit_start2, ctx.scramble_bit_end2);
				xor_result ^= xor_byte_bits(pixel_buf[output_pos + 3], ctx.scramble_bit_start3, ctx.scramble_bit_end3);

				lsb = get_next_bit_rev(p_metadata, ref metadata_pos, ref meta_bit_pos);

				// Byte 0's parity range starts at bit 1, so the bit overwritten here is not part
				// of the parity. The parity can still be recomputed from the written group.
				pixel_buf[output_pos] = bit_set(pixel_buf[output_pos], 0x1, (byte)(lsb ^ xor_result));
				output_pos += 4;
			}
		}

		private static byte bit_set(byte c, byte mask, byte bit_value)
		{
			return (byte)((bit_value * (mask)) | (c & ~(mask)));
		}

		private static dv_status dv_md_over_hdmi_tx_destroy(object h_md_over_hdmi_tx)
		{
			return dv_status.DV_MOHTX_OK;
		}

		public static dv_status dv_md_over_hdmi_tx_init(ref dv_md_over_hdmi_tx_ctx_t p_ctx, dv_md_over_hdmi_tx_conf_t p_conf)
		{

			// An initialized context is returned unchanged, so a later call with a different
			// p_conf has no effect.
			if (p_ctx.f_init)
			{
				return dv_status.DV_MOHTX_OK;
			}

			p_ctx.scramble_bit_start0 = 1;
			p_ctx.scramble_bit_end0 = 7;
			p_ctx.scramble_bit_start1 = 0;
			p_ctx.scramble_bit_end1 = 3;
			p_ctx.scramble_bit_start2 = 0;
			p_ctx.scramble_bit_end2 = 7;
			p_ctx.scramble_bit_start3 = 0;
			p_ctx.scramble_bit_end3 = 3;
			p_ctx.interval = 4096;
			p_ctx.packet_repeat = p_conf.packet_repeat;
			p_ctx.image_width = p_conf.image_width;
			p_ctx.image_height = p_conf.image_height;
			p_ctx.bitdepth = p_conf.bitdepth;
			// Four bytes per pixel; 1920 by 1080 gives 8,294,400 bytes, the limit
			// ProccessPixelBuffer checks.
			p_ctx.input_frame_size = (uint)p_conf.image_width * (uint)p_conf.image_height * 4;
			p_ctx.f_init = true;

			return dv_status.DV_MOHTX_OK;
		}

		public static dv_status ProccessPixelBuffer(dv_md_over_hdmi_tx_ctx_t h_md_over_hdmi_tx, IList<byte> p_uyvy_buf, IList<byte> p_md_buf)
		{     //* Create the metadata packets from the metadata buffer */
			var ctx = h_md_over_hdmi_tx;

			if (!ctx.f_init)
			{
				return dv_status.DV_MOHTX_UNINITIALIZE;
			}

			// Only 12-bit images are supported
			if (12 - ctx.bitdepth > 0)
			{
				// Depths below 12 are rejected before any packet is built.
				return dv_status.DV_MOHTX_UNKNOWN_ERR;
			}

			packetize_metadata(ctx, System.Linq.Enumerable.ToArray(p_md_buf));

			// Metadata packets are inserted into scanlines with a specific interval (as defined in CTA 861-G)
			// e.g. ctx.interval = 4096
			// e.g. ctx.num_packets = 4
			// e.g. ctx.packet_repeat; = 4
			if ((ctx.interval * ctx.num_packets * ctx.packet_repeat) > ctx.input_frame_size)
			{
				// 4 packets repeated 4 times at 4096 bytes need 65,536 bytes, far under a 1920 by
				// 1080 frame.
				return dv_status.DV_MOHTX_METADATA_SZ_TOO_LARGE;
			}
			// Copy j of packet i starts at (i * packet_repeat + j) * interval, so with repeat 4
			// the first copy of packet 1 starts at 16384.
			int buffer_index = 0;
			for (ushort i = 0; i < ctx.num_packets; i++)
			{
				for (ushort j = 0; j < ctx.packet_repeat; j++)
				{
					scramble_metadata(p_uyvy_buf, buffer_index, ctx.metadata_packets[i], ctx); // bufptr = frame buffer, metadata_packets[i] = package of metadata to scramble into the buffer
					buffer_index += ctx.interval;
				}
			}
			return dv_status.DV_MOHTX_OK;
		}

		private static string[] dv_md_over_hdmi_tx_errstr = new string[] {
			"",
			"metadata over HDMI TX un-initialized",	// DV_MOHTX_UNINITIALIZE
			"metadata over HDMI TX handle invalid",	// DV_MOHTX_HANDLE_INVALID
			"metdataa over HDMI TX metadata packet buffer allocation failed",	// DV_MOHTX_METADATA_PKT_ALLOC_FAIL
			"metdataa over HDMI TX metadata packet is too large",	// DV_MOHTX_METADATA_SZ_TOO_LARGE
			"metdataa over HDMI TX error unknown",	// DV_MOHTX_UNKNOWN_ERR
		};

		/// <summary>
		/// Depends on the enum values matching the array order, with index 0 the empty entry. Any
		/// code at or above DV_MOHTX_UNKNOWN_ERR gets the unknown-error text.
		/// </summary>
		private static string dv_md_over_hdmi_tx_get_errstr(uint err_code)
		{
			if (err_code < (uint)(dv_status.DV_MOHTX_UNKNOWN_ERR))
			{
				return dv_md_over_hdmi_tx_errstr[err_code];
			}
			else
			{
				return dv_md_over_hdmi_tx_errstr[(int)dv_status.DV_MOHTX_UNKNOWN_ERR];
			}
		}

		private static string dv_md_over_hdmi_tx_get_api_ver()
		{
			// Built once and cached. The format has no separator between minor and patch, so 0, 1,
			// 0 yields "0.10".
			if (string.IsNullOrWhiteSpace(str_api_ver))
			{
				str_api_ver = string.Format("{0}.{1}{2}",
							MD_OVER_HDMI_TX_API_VERSION_MAJOR,
							MD_OVER_HDMI_TX_API_VERSION_MINOR,
							MD_OVER_HDMI_TX_API_VERSION_PATCH);
			}

			return str_api_ver;
		}

		private static string dv_md_over_hdmi_tx_get_algo_ver()
		{
			if (string.IsNullOrWhiteSpace(str_algo_ver))
			{
				str_algo_ver = string.Format("{0}.{1}{2}",
						   MD_OVER_HDMI_TX_ALGO_VERSION_MAJOR,
						   MD_OVER_HDMI_TX_ALGO_VERSION_MINOR,
						   MD_OVER_HDMI_TX_ALGO_VERSION_PATCH);
			}

			return str_algo_ver;
		}

		private static string str_api_ver = string.Empty;
		private static string str_algo_ver = string.Empty;
		private static string str_print_buf;

		private const byte MD_OVER_HDMI_TX_ALGO_VERSION_MAJOR = 0;
		private const byte MD_OVER_HDMI_TX_ALGO_VERSION_MINOR = 1;
		private const byte MD_OVER_HDMI_TX_ALGO_VERSION_PATCH = 0;

		private const byte FIRST_METADATA_PKT_SZ = 119;  //First packet body size in bytes (PB - 117+Metadata Size Fields 2 bytes)
		private const byte FOLLOW_ON_METADATA_PKT_SZ = 121;  //Following packet body size in bytes (PB - 121 bytes)

	}


}
