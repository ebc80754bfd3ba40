using System;
using System.Runtime.InteropServices;

namespace Cal.CalIO
{
    /// <summary>
    /// Level 4 extension block: the anchor PQ and anchor power.
    /// Packed like DV_Metadata_Ext_level_5: the field order is the wire order, high byte first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct DV_Metadata_Ext_level_4 : IDV_MD_Ext
    {
        public byte anchor_PQ_hi;
        public byte anchor_PQ_lo;
        public byte anchor_power_hi;
        public byte anchor_power_lo;

        public byte[] GetBytes()
        {
            return GetBytes(this);
        }
        public static byte[] GetBytes(DV_Metadata_Ext_level_4 str)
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
