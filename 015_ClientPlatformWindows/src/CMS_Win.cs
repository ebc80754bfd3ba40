using System;
using System.Runtime.InteropServices;

namespace ClientPlatform.Windows
{
    /// <summary>
    /// The Windows GDI calls that read and load a display's gamma ramp.
    /// </summary>
    internal static class CMS_Win
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern bool GetDeviceGammaRamp(IntPtr hdc, ref RAMP lpRamp);

        [DllImport("gdi32.dll")]
        public static extern bool SetDeviceGammaRamp(IntPtr hdc, ref RAMP lpRamp);
    }
}
