using System.Runtime.InteropServices;

namespace Cal.CalIO
{
    /// <summary>
    /// The base block of Dolby Vision display-management metadata. Multi-byte values are split
    /// into bytes, high byte first; DolbyMetadataSimpleWrapper joins them into numbers. The field
    /// order is the wire order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public class DV_MetadataBase
    {
        public byte YCCtoRGB_coef0_hi;
        public byte YCCtoRGB_coef0_lo;
        public byte YCCtoRGB_coef1_hi;
        public byte YCCtoRGB_coef1_lo;
        public byte YCCtoRGB_coef2_hi;
        public byte YCCtoRGB_coef2_lo;
        public byte YCCtoRGB_coef3_hi;
        public byte YCCtoRGB_coef3_lo;
        public byte YCCtoRGB_coef4_hi;
        public byte YCCtoRGB_coef4_lo;
        public byte YCCtoRGB_coef5_hi;
        public byte YCCtoRGB_coef5_lo;
        public byte YCCtoRGB_coef6_hi;
        public byte YCCtoRGB_coef6_lo;
        public byte YCCtoRGB_coef7_hi;
        public byte YCCtoRGB_coef7_lo;
        public byte YCCtoRGB_coef8_hi;
        public byte YCCtoRGB_coef8_lo;
        public byte YCCtoRGB_offset0_byte3;
        public byte YCCtoRGB_offset0_byte2;
        public byte YCCtoRGB_offset0_byte1;
        public byte YCCtoRGB_offset0_byte0;
        public byte YCCtoRGB_offset1_byte3;
        public byte YCCtoRGB_offset1_byte2;
        public byte YCCtoRGB_offset1_byte1;
        public byte YCCtoRGB_offset1_byte0;
        public byte YCCtoRGB_offset2_byte3;
        public byte YCCtoRGB_offset2_byte2;
        public byte YCCtoRGB_offset2_byte1;
        public byte YCCtoRGB_offset2_byte0;
        public byte RGBtoLMS_coef0_hi;
        public byte RGBtoLMS_coef0_lo;
        public byte RGBtoLMS_coef1_hi;
        public byte RGBtoLMS_coef1_lo;
        public byte RGBtoLMS_coef2_hi;
        public byte RGBtoLMS_coef2_lo;
        public byte RGBtoLMS_coef3_hi;
        public byte RGBtoLMS_coef3_lo;
        public byte RGBtoLMS_coef4_hi;
        public byte RGBtoLMS_coef4_lo;
        public byte RGBtoLMS_coef5_hi;
        public byte RGBtoLMS_coef5_lo;
        public byte RGBtoLMS_coef6_hi;
        public byte RGBtoLMS_coef6_lo;
        public byte RGBtoLMS_coef7_hi;
        public byte RGBtoLMS_coef7_lo;
        public byte RGBtoLMS_coef8_hi;
        public byte RGBtoLMS_coef8_lo;
        public byte signal_eotf_hi;
        public byte signal_eotf_lo;
        public byte signal_eotf_param0_hi;
        public byte signal_eotf_param0_lo;
        public byte signal_eotf_param1_hi;
        public byte signal_eotf_param1_lo;
        public byte signal_eotf_param2_byte3;
        public byte signal_eotf_param2_byte2;
        public byte signal_eotf_param2_byte1;
        public byte signal_eotf_param2_byte0;
        public byte signal_bit_depth;
        public byte signal_color_space;
        public byte signal_chroma_format;
        public byte signal_full_range_flag;
        public byte source_min_PQ_hi;
        public byte source_min_PQ_lo;
        public byte source_max_PQ_hi;
        public byte source_max_PQ_lo;
        public byte source_diagonal_hi;
        public byte source_diagonal_lo;
    }
}
