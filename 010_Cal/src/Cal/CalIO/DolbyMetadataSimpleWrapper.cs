/*
 * Builds fixed-size metadata packets and offers a wrapper that reads and writes the split byte
 * fields of DV_MetadataBase as whole ushort or uint values. A packet serializes as three header
 * bytes, then the body bytes from its IMetadataContents, then four CRC bytes. With either body
 * type here that body is 121 bytes, so the packet is 128. The wrapper holds no values of its own:
 * each property joins bytes big-endian on get and splits them on set. The *_PQ_Nits properties
 * convert through Gamma_ST2084 on a 0–4095 code scale, and GetDefaultPulsar fills a new object
 * through the same setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Cal.CalIO
{
		    /// <summary>
		    /// Packet layout in byte order: header0..header2, the metadata body, then crc3 down to
		    /// crc0, so the CRC goes out most significant byte first. The CRC bytes are only
		    /// carried here; nothing in this struct computes them.
		    /// </summary>
		    internal struct EDRMetaDataPacket
        {
            public byte header0;
            public byte header1;
            public byte header2;
            public IMetadataContents metadata;
            public byte crc3;
            public byte crc2;
            public byte crc1;
            public byte crc0;

            /// <summary>
            /// Concatenates fields in wire order; e.g. with a 121-byte body the result is 3 + 121 +
            /// 4 = 128 bytes. metadata must be assigned first, since a default struct has it null
            /// and the AddRange call would throw NullReferenceException.
            /// </summary>
            public byte[] GetBytes()
            {
                 var all = new List<byte> { header0, header1, header2 };
                 all.AddRange(metadata.GetBytes());
                 all.Add(crc3);
                 all.Add(crc2);
                 all.Add(crc1);
                 all.Add(crc0);

                 return all.ToArray();
            }
        }

        /// <summary>
        /// Body of the first packet: a two-byte big-endian length (hi then lo) followed by 119
        /// payload bytes, together filling the same 121 bytes as a following-packet body.
        /// </summary>
        internal class FirstPacketBody : IMetadataContents
        {
            public byte metadata_length_hi;
            public byte metadata_length_lo;
            public byte[] metadata_body;

            /// <summary>
            /// Starts with a zeroed 119-byte payload and a length of zero, so GetBytes on a fresh
            /// instance yields 121 zero bytes.
            /// </summary>
            public FirstPacketBody()
            {
                metadata_body = new byte[119];
                metadata_length_hi = 0;
                metadata_length_lo = 0;
            }

            /// <summary>
            /// Always returns exactly 121 bytes whatever metadata_body holds; the length bytes are
            /// copied as set and are not derived from the payload.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] metadata_byte = new byte[121];
                metadata_byte[0] = metadata_length_hi;
                metadata_byte[1] = metadata_length_lo;
                if (metadata_body != null)
                {
                    // A longer payload is truncated to its first 119 bytes; a shorter one is
                    // copied in full and the rest stays zero, e.g. a 100-byte payload leaves bytes
                    // 102–120 zero. A null payload leaves everything after the two length bytes
                    // zero.
                    if (metadata_body.Length >= 119)
                        Array.Copy(metadata_body, 0, metadata_byte, 2, 119);
                    else
                        Array.Copy(metadata_body, 0, metadata_byte, 2, metadata_body.Length);

                }
                return metadata_byte;

            }


        }

        /// <summary>
        /// Body of each packet after the first: 121 raw payload bytes with no length prefix.
        /// </summary>
        internal class FollowingPacketBody : IMetadataContents
        {
            public byte[] metadata_body;
            public FollowingPacketBody()
            {
                metadata_body = new byte[121];

            }
            /// <summary>
            /// Normalizes the payload to exactly 121 bytes: longer input is cut after byte 120,
            /// shorter input is zero-padded, and null gives all zeros.
            /// </summary>
            public byte[] GetBytes()
            {
                byte[] metadata_byte = new byte[121];
                if (metadata_body != null)
                {
                    if (metadata_body.Length >= 121)
                        Array.Copy(metadata_body, metadata_byte, 121);
                    else
                        Array.Copy(metadata_body, metadata_byte, metadata_body.Length);
                }
                return metadata_byte;
            }

        }




        /// <summary>
        /// Field container with no behaviour of its own: nothing in it allocates metadata_packets
        /// or keeps num_packets in step with that array's length, so whoever fills it must do both.
        /// </summary>
        internal class dv_md_over_hdmi_tx_ctx_t
        {
            public bool f_init;
            public ushort image_width;
            public ushort image_height;
            public ushort bitdepth;
            public ushort interval;
            public ushort packet_repeat;
            public uint input_frame_size;
            /// <summary>
            /// EDRMetaDataPacket is a struct, so elements are stored by value; editing a copy read
            /// out of the array leaves the element unchanged, and fields must be assigned through
            /// the index, e.g. metadata_packets[i].crc0 = x.
            /// </summary>
            public EDRMetaDataPacket[] metadata_packets;
            public ushort num_packets;
            public byte scramble_bit_start0;
            public byte scramble_bit_end0;
            public byte scramble_bit_start1;
            public byte scramble_bit_end1;
            public byte scramble_bit_start2;
            public byte scramble_bit_end2;
            public byte scramble_bit_start3;
            public byte scramble_bit_end3;

        }


		    /// <summary>
    /// Provides a convenient way to test and calibrate HDR by (falsely) exposing a simple interface to Dolby Vision private metadata fields
    /// </summary>
     public class DolbyMetadataSimpleWrapper
    {
        /// <summary>
        /// Every property below reads and writes this object's byte fields directly; the wrapper
        /// caches nothing, so a getter always reflects the current bytes. If it is null, any
        /// property access throws NullReferenceException.
        /// </summary>
        private DV_MetadataBase _PrivateMD;

        public DV_MetadataBase PrivateMD
        {
            get { return _PrivateMD; }
            set { _PrivateMD = value; }
        }
        /// <summary>
        /// Takes the metadata object as given and does not copy or validate it.
        /// </summary>
        public DolbyMetadataSimpleWrapper(DV_MetadataBase privateMD)
        {
            _PrivateMD = privateMD;

        }

        /// <summary>
        /// Getter: hi &lt;&lt; 8 | lo, e.g. hi 0x20 and lo 0x00 give 8192. Setter: value &gt;&gt; 8
        /// gives the high byte and masking with 0xFF the low one, e.g. 9702 = 0x25E6 stores hi 0x25
        /// (37) and lo 0xE6 (230). The getter cannot overflow because two bytes top out at 0xFFFF.
        /// The other ushort properties below use the same pattern.
        /// </summary>
        public ushort YCCtoRGB_coef0 { get { return (UInt16)((_PrivateMD.YCCtoRGB_coef0_hi << 8) | (_PrivateMD.YCCtoRGB_coef0_lo)); } set { _PrivateMD.YCCtoRGB_coef0_hi = (byte)(value >> 8); _PrivateMD.YCCtoRGB_coef0_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort YCCtoRGB_coef1 { get { return (UInt16)((_PrivateMD.YCCtoRGB_coef1_hi << 8) | (_PrivateMD.YCCtoRGB_coef1_lo)); } set { _PrivateMD.YCCtoRGB_coef1_hi = (byte)(value >> 8); _PrivateMD.YCCtoRGB_coef1_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort YCCtoRGB_coef2 { get { return (UInt16)((_PrivateMD.YCCtoRGB_coef2_hi << 8) | (_PrivateMD.YCCtoRGB_coef2_lo)); } set { _PrivateMD.YCCtoRGB_coef2_hi = (byte)(value >> 8); _PrivateMD.YCCtoRGB_coef2_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort YCCtoRGB_coef3 { get { return (UInt16)((_PrivateMD.YCCtoRGB_coef3_hi << 8) | (_PrivateMD.YCCtoRGB_coef3_lo)); } set { _PrivateMD.YCCtoRGB_coef3_hi = (byte)(value >> 8); _PrivateMD.YCCtoRGB_coef3_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort YCCtoRGB_coef4 { get { return (UInt16)((_PrivateMD.YCCtoRGB_coef4_hi << 8) | (_PrivateMD.YCCtoRGB_coef4_lo)); } set { _PrivateMD.YCCtoRGB_coef4_hi = (byte)(value >> 8); _PrivateMD.YCCtoRGB_coef4_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort YCCtoRGB_coef5 { get { return (UInt16)((_PrivateMD.YCCtoRGB_coef5_hi << 8) | (_PrivateMD.YCCtoRGB_coef5_lo)); } set { _PrivateMD.YCCtoRGB_coef5_hi = (byte)(value >> 8); _PrivateMD.YCCtoRGB_coef5_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort YCCtoRGB_coef6 { get { return (UInt16)((_PrivateMD.YCCtoRGB_coef6_hi << 8) | (_PrivateMD.YCCtoRGB_coef6_lo)); } set { _PrivateMD.YCCtoRGB_coef6_hi = (byte)(value >> 8); _PrivateMD.YCCtoRGB_coef6_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort YCCtoRGB_coef7 { get { return (UInt16)((_PrivateMD.YCCtoRGB_coef7_hi << 8) | (_PrivateMD.YCCtoRGB_coef7_lo)); } set { _PrivateMD.YCCtoRGB_coef7_hi = (byte)(value >> 8); _PrivateMD.YCCtoRGB_coef7_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort YCCtoRGB_coef8 { get { return (UInt16)((_PrivateMD.YCCtoRGB_coef8_hi << 8) | (_PrivateMD.YCCtoRGB_coef8_lo)); } set { _PrivateMD.YCCtoRGB_coef8_hi = (byte)(value >> 8); _PrivateMD.YCCtoRGB_coef8_lo = (byte)(((0b00000000_11111111) & value)); } }

        /// <summary>
        /// Four-byte big-endian form: byte3 is the most significant. E.g. 0x01020304 stores byte3 =
        /// 1, byte2 = 2, byte1 = 3 and byte0 = 4, and the getter shifts them back by 24, 16, 8 and
        /// 0. Casting each byte to UInt32 before shifting keeps byte3 &lt;&lt; 24 unsigned.
        /// </summary>
        public UInt32 YCCtoRGB_offset0 { get { return (UInt32)(((UInt32)(_PrivateMD.YCCtoRGB_offset0_byte3) << 24) | ((UInt32)(_PrivateMD.YCCtoRGB_offset0_byte2) << 16) | ((UInt32)(_PrivateMD.YCCtoRGB_offset0_byte1) << 8) | (_PrivateMD.YCCtoRGB_offset0_byte0)); } set { _PrivateMD.YCCtoRGB_offset0_byte3 = (byte)((UInt32)(value) >> 24); _PrivateMD.YCCtoRGB_offset0_byte2 = (byte)((((UInt32)(value) >> 16) & (0b00000000_00000000_00000000_11111111))); _PrivateMD.YCCtoRGB_offset0_byte1 = (byte)((((UInt32)(value) >> 8) & (0b00000000_00000000_00000000_11111111))); _PrivateMD.YCCtoRGB_offset0_byte0 = (byte)(((0b00000000_00000000_00000000_11111111) & value)); } }
        public UInt32 YCCtoRGB_offset1 { get { return (UInt32)(((UInt32)(_PrivateMD.YCCtoRGB_offset1_byte3) << 24) | ((UInt32)(_PrivateMD.YCCtoRGB_offset1_byte2) << 16) | ((UInt32)(_PrivateMD.YCCtoRGB_offset1_byte1) << 8) | (_PrivateMD.YCCtoRGB_offset1_byte0)); } set { _PrivateMD.YCCtoRGB_offset1_byte3 = (byte)((UInt32)(value) >> 24); _PrivateMD.YCCtoRGB_offset1_byte2 = (byte)((((UInt32)(value) >> 16) & (0b00000000_00000000_00000000_11111111))); _PrivateMD.YCCtoRGB_offset1_byte1 = (byte)((((UInt32)(value) >> 8) & (0b00000000_00000000_00000000_11111111))); _PrivateMD.YCCtoRGB_offset1_byte0 = (byte)(((0b00000000_00000000_00000000_11111111) & value)); } }
        public UInt32 YCCtoRGB_offset2 { get { return (UInt32)(((UInt32)(_PrivateMD.YCCtoRGB_offset2_byte3) << 24) | ((UInt32)(_PrivateMD.YCCtoRGB_offset2_byte2) << 16) | ((UInt32)(_PrivateMD.YCCtoRGB_offset2_byte1) << 8) | (_PrivateMD.YCCtoRGB_offset2_byte0)); } set { _PrivateMD.YCCtoRGB_offset2_byte3 = (byte)((UInt32)(value) >> 24); _PrivateMD.YCCtoRGB_offset2_byte2 = (byte)((((UInt32)(value) >> 16) & (0b00000000_00000000_00000000_11111111))); _PrivateMD.YCCtoRGB_offset2_byte1 = (byte)((((UInt32)(value) >> 8) & (0b00000000_00000000_00000000_11111111))); _PrivateMD.YCCtoRGB_offset2_byte0 = (byte)(((0b00000000_00000000_00000000_11111111) & value)); } }

        public ushort RGBtoLMS_coef0 { get { return (UInt16)((_PrivateMD.RGBtoLMS_coef0_hi << 8) | (_PrivateMD.RGBtoLMS_coef0_lo)); } set { _PrivateMD.RGBtoLMS_coef0_hi = (byte)(value >> 8); _PrivateMD.RGBtoLMS_coef0_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort RGBtoLMS_coef1 { get { return (UInt16)((_PrivateMD.RGBtoLMS_coef1_hi << 8) | (_PrivateMD.RGBtoLMS_coef1_lo)); } set { _PrivateMD.RGBtoLMS_coef1_hi = (byte)(value >> 8); _PrivateMD.RGBtoLMS_coef1_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort RGBtoLMS_coef2 { get { return (UInt16)((_PrivateMD.RGBtoLMS_coef2_hi << 8) | (_PrivateMD.RGBtoLMS_coef2_lo)); } set { _PrivateMD.RGBtoLMS_coef2_hi = (byte)(value >> 8); _PrivateMD.RGBtoLMS_coef2_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort RGBtoLMS_coef3 { get { return (UInt16)((_PrivateMD.RGBtoLMS_coef3_hi << 8) | (_PrivateMD.RGBtoLMS_coef3_lo)); } set { _PrivateMD.RGBtoLMS_coef3_hi = (byte)(value >> 8); _PrivateMD.RGBtoLMS_coef3_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort RGBtoLMS_coef4 { get { return (UInt16)((_PrivateMD.RGBtoLMS_coef4_hi << 8) | (_PrivateMD.RGBtoLMS_coef4_lo)); } set { _PrivateMD.RGBtoLMS_coef4_hi = (byte)(value >> 8); _PrivateMD.RGBtoLMS_coef4_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort RGBtoLMS_coef5 { get { return (UInt16)((_PrivateMD.RGBtoLMS_coef5_hi << 8) | (_PrivateMD.RGBtoLMS_coef5_lo)); } set { _PrivateMD.RGBtoLMS_coef5_hi = (byte)(value >> 8); _PrivateMD.RGBtoLMS_coef5_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort RGBtoLMS_coef6 { get { return (UInt16)((_PrivateMD.RGBtoLMS_coef6_hi << 8) | (_PrivateMD.RGBtoLMS_coef6_lo)); } set { _PrivateMD.RGBtoLMS_coef6_hi = (byte)(value >> 8); _PrivateMD.RGBtoLMS_coef6_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort RGBtoLMS_coef7 { get { return (UInt16)((_PrivateMD.RGBtoLMS_coef7_hi << 8) | (_PrivateMD.RGBtoLMS_coef7_lo)); } set { _PrivateMD.RGBtoLMS_coef7_hi = (byte)(value >> 8); _PrivateMD.RGBtoLMS_coef7_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort RGBtoLMS_coef8 { get { return (UInt16)((_PrivateMD.RGBtoLMS_coef8_hi << 8) | (_PrivateMD.RGBtoLMS_coef8_lo)); } set { _PrivateMD.RGBtoLMS_coef8_hi = (byte)(value >> 8); _PrivateMD.RGBtoLMS_coef8_lo = (byte)(((0b00000000_11111111) & value)); } }

        public ushort signal_eotf { get { return (UInt16)((_PrivateMD.signal_eotf_hi << 8) | (_PrivateMD.signal_eotf_lo)); } set { _PrivateMD.signal_eotf_hi = (byte)(value >> 8); _PrivateMD.signal_eotf_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort signal_eotf_param0 { get { return (UInt16)((_PrivateMD.signal_eotf_param0_hi << 8) | (_PrivateMD.signal_eotf_param0_lo)); } set { _PrivateMD.signal_eotf_param0_hi = (byte)(value >> 8); _PrivateMD.signal_eotf_param0_lo = (byte)(((0b00000000_11111111) & value)); } }
        public ushort signal_eotf_param1 { get { return (UInt16)((_PrivateMD.signal_eotf_param1_hi << 8) | (_PrivateMD.signal_eotf_param1_lo)); } set { _PrivateMD.signal_eotf_param1_hi = (byte)(value >> 8); _PrivateMD.signal_eotf_param1_lo = (byte)(((0b00000000_11111111) & value)); } }
        public UInt32 signal_eotf_param2 { get { return (UInt32)(((UInt32)(_PrivateMD.signal_eotf_param2_byte3) << 24) | ((UInt32)(_PrivateMD.signal_eotf_param2_byte2) << 16) | ((UInt32)(_PrivateMD.signal_eotf_param2_byte1) << 8) | (_PrivateMD.signal_eotf_param2_byte0)); } set { _PrivateMD.signal_eotf_param2_byte3 = (byte)((UInt32)(value) >> 24); _PrivateMD.signal_eotf_param2_byte2 = (byte)((((UInt32)(value) >> 16) & (0b00000000_00000000_00000000_11111111))); _PrivateMD.signal_eotf_param2_byte1 = (byte)((((UInt32)(value) >> 8) & (0b00000000_00000000_00000000_11111111))); _PrivateMD.signal_eotf_param2_byte0 = (byte)(((0b00000000_00000000_00000000_11111111) & value)); } }
        /// <summary>
        /// Single-byte fields need no splitting, so these four properties pass the value straight
        /// through.
        /// </summary>
        public byte signal_bit_depth { get { return _PrivateMD.signal_bit_depth; } set { _PrivateMD.signal_bit_depth = value; } }
        public byte signal_color_space { get { return _PrivateMD.signal_color_space; } set { _PrivateMD.signal_color_space = value; } }
        public byte signal_chroma_format { get { return _PrivateMD.signal_chroma_format; } set { _PrivateMD.signal_chroma_format = value; } }
        public byte signal_full_range_flag { get { return _PrivateMD.signal_full_range_flag; } set { _PrivateMD.signal_full_range_flag = value; } }

        /// <summary>
        /// Raw code on the 0–4095 scale used by the _Nits property below. The property itself
        /// accepts any ushort and applies no range check.
        /// </summary>
        public ushort source_min_PQ { get { return (UInt16)((_PrivateMD.source_min_PQ_hi << 8) | (_PrivateMD.source_min_PQ_lo)); } set { _PrivateMD.source_min_PQ_hi = (byte)(value >> 8); _PrivateMD.source_min_PQ_lo = (byte)(((0b00000000_11111111) & value)); } }
        /// <summary>
        /// Converts between the raw code and luminance by normalizing the code to a 0–1 fraction of
        /// 4095 and mapping it through Gamma_ST2084.
        /// </summary>
        public double source_min_PQ_Nits
        {
            // E.g. the code 62 becomes the fraction 62 / 4095 ≈ 0.01514 before conversion.
            // Dividing by 4095d forces floating-point division, because source_min_PQ / 4095 in
            // integers would be 0 for every code below 4095.
            get { return Gamma_ST2084.PQPercToNits(source_min_PQ / 4095d); }
            // Rounds to the nearest code, so a read after a write can differ slightly from the
            // value written, since only 4096 distinct levels exist. Math.Round's default midpoint
            // rule rounds to even.
            set { source_min_PQ = (UInt16)(Math.Round(Gamma_ST2084.NitsToPQPerc(value) * 4095d)); }
        }
        public ushort source_max_PQ { get { return (UInt16)((_PrivateMD.source_max_PQ_hi << 8) | (_PrivateMD.source_max_PQ_lo)); } set { _PrivateMD.source_max_PQ_hi = (byte)(value >> 8); _PrivateMD.source_max_PQ_lo = (byte)(((0b00000000_11111111) & value)); } }

        /// <summary>
        /// Same conversion as source_min_PQ_Nits, applied to source_max_PQ. E.g. the code 3697 is
        /// the fraction 3697 / 4095 ≈ 0.9028.
        /// </summary>
        public double source_max_PQ_Nits
        {
            get { return Gamma_ST2084.PQPercToNits(source_max_PQ / 4095d); }
            set { source_max_PQ = (UInt16)(Math.Round(Gamma_ST2084.NitsToPQPerc(value) * 4095d)); }
        }

        public ushort source_diagonal { get { return (UInt16)((_PrivateMD.source_diagonal_hi << 8) | (_PrivateMD.source_diagonal_lo)); } set { _PrivateMD.source_diagonal_hi = (byte)(value >> 8); _PrivateMD.source_diagonal_lo = (byte)(((0b00000000_11111111) & value)); } }

        /// <summary>
        /// Returns a wrapper over a new DV_MetadataBase with a fixed set of values. Because the
        /// initializer goes through the setters, each multi-byte value lands split across its hi/lo
        /// or byte0–byte3 fields.
        /// </summary>
        public static DolbyMetadataSimpleWrapper GetDefaultPulsar()
        {
            DV_MetadataBase PrivateMD = new DV_MetadataBase();

            // Object-initializer assignments run after the constructor has stored PrivateMD, so
            // each setter writes into that new object. signal_eotf = 65535 sets both of its bytes
            // to 0xFF.
            DolbyMetadataSimpleWrapper ret = new DolbyMetadataSimpleWrapper(PrivateMD)
            {
                YCCtoRGB_coef0 = 8192,
                YCCtoRGB_coef1 = 0,
                YCCtoRGB_coef2 = 0,
                YCCtoRGB_coef3 = 0,
                YCCtoRGB_coef4 = 8192,
                YCCtoRGB_coef5 = 0,
                YCCtoRGB_coef6 = 0,
                YCCtoRGB_coef7 = 0,
                YCCtoRGB_coef8 = 8192,
                YCCtoRGB_offset0 = 0,
                YCCtoRGB_offset1 = 0,
                YCCtoRGB_offset2 = 0,
                RGBtoLMS_coef0 = 5845,
                RGBtoLMS_coef1 = 9702,
                RGBtoLMS_coef2 = 837,
                RGBtoLMS_coef3 = 2568,
                RGBtoLMS_coef4 = 12256,
                RGBtoLMS_coef5 = 1561,
                RGBtoLMS_coef6 = 0,
                RGBtoLMS_coef7 = 679,
                RGBtoLMS_coef8 = 15705,
                signal_eotf = 65535,
                signal_eotf_param0 = 0,
                signal_eotf_param1 = 0,
                signal_eotf_param2 = 0,
                signal_bit_depth = 16,
                signal_color_space = 1,
                signal_chroma_format = 2,
                signal_full_range_flag = 1,
                source_min_PQ = 62,
                source_max_PQ = 3697,
                source_diagonal = 42
            };

            return ret;
          

        }
    }
}
