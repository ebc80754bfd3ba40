/*
 * Serializes eight one-byte fields, stored as high/low pairs for the left, right, top and bottom
 * offsets, into a byte array by marshalling the struct through unmanaged memory. Pack=1 with only
 * byte fields leaves no padding, so the array is 8 bytes in declaration order, each offset high
 * byte first.
 */
using System;
using System.Runtime.InteropServices;

namespace Cal.CalIO
{
	//****ATTENTION****
	//Do not use auto packing function.
	//You must use here the packing function like #pragma pack(push).
    [StructLayout(LayoutKind.Sequential, Pack=1)]       
    public struct DV_Metadata_Ext_level_5 : IDV_MD_Ext
    {
        public byte active_area_left_offset_hi;
        public byte active_area_left_offset_lo;
        public byte active_area_right_offset_hi;
        public byte active_area_right_offset_lo;
        public byte active_area_top_offset_hi;
        public byte active_area_top_offset_lo;
        public byte active_area_bottom_offset_hi;
        public byte active_area_bottom_offset_lo;
        public byte[] GetBytes()
        {
           return GetBytes(this);

        }
        public static byte[] GetBytes(DV_Metadata_Ext_level_5 str)
        {
            // With Pack=1 and eight byte fields the marshalled size is 8, so the array and the
            // unmanaged buffer are both 8 bytes.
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
