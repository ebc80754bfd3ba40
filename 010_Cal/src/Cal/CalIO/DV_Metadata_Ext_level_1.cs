using System;
using System.Runtime.InteropServices;

namespace Cal.CalIO
{
    /// <summary>
    /// Level 1 extension block: the content's minimum, maximum and average PQ codes.
    /// Packed like DV_Metadata_Ext_level_5: the field order is the wire order, high byte first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct DV_Metadata_Ext_level_1 : IDV_MD_Ext
    {
        public byte min_PQ_hi;
        public byte min_PQ_lo;
        public byte max_PQ_hi;
        public byte max_PQ_lo;
        public byte avg_PQ_hi;
        public byte avg_PQ_lo;

        public byte[] GetBytes()
        {
            return GetBytes(this);
        }
        public static byte[] GetBytes(DV_Metadata_Ext_level_1 str)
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
