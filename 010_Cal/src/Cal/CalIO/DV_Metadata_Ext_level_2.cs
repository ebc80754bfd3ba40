using System;
using System.Runtime.InteropServices;

namespace Cal.CalIO
{
    /// <summary>
    /// Level 2 extension block: the trim for one target display peak.
    /// Packed like DV_Metadata_Ext_level_5: the field order is the wire order, high byte first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct DV_Metadata_Ext_level_2 : IDV_MD_Ext
    {
        public byte target_max_PQ_hi;
        public byte target_max_PQ_lo;
        public byte trim_slope_hi;
        public byte trim_slope_lo;
        public byte trim_offset_hi;
        public byte trim_offset_lo;
        public byte trim_power_hi;
        public byte trim_power_lo;
        public byte trim_chroma_weight_hi;
        public byte trim_chroma_weight_lo;
        public byte trim_saturation_gain_hi;
        public byte trim_saturation_gain_lo;
        public byte ms_weight_hi;
        public byte ms_weight_lo;

        public byte[] GetBytes()
        {
            return GetBytes(this);
        }
        public static byte[] GetBytes(DV_Metadata_Ext_level_2 str)
        {
            int size = Marshal.SizeOf(str);
            byte[] arr = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(str, ptr, true);
            Marshal.Copy(ptr, arr, 0, size);
            Marshal.FreeHGlobal(ptr);
            return arr;
        }
    }
}
