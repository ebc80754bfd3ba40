/*
 * Five path buffers of 4096 bytes each, laid out back to back with no padding so they can be
 * marshaled to native code. GetBytes flattens them in declaration order.
 */
using System;

using System.Runtime.InteropServices;

namespace QuadaZo
{
    #region native_structs

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CM_InitStruct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] Path;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] DllPath;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] ProfilePath;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] LutPath;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096)]
        public byte[] DataPath;

        public byte[] GetBytes()
        {
            // The buffer holds 5 × 4096 = 20480 bytes. Each array must be non-null and at least
            // 4096 long, or Array.Copy throws.
            var CMBytes = new byte[20480];

            // Offsets step by 4096, so DataPath starts at 4 × 4096 = 16384.
            Array.Copy(Path, 0, CMBytes, 0, 4096);
            Array.Copy(DllPath, 0, CMBytes, 4096, 4096);
            Array.Copy(ProfilePath, 0, CMBytes, 8192, 4096);
            Array.Copy(LutPath, 0, CMBytes, 12288, 4096);
            Array.Copy(DataPath, 0, CMBytes, 16384, 4096);

            return CMBytes;
        }
    }
    #endregion
}
