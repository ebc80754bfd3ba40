using System;
using System.Runtime.InteropServices;

namespace PRIRETIA.ADL
{
    /// <summary>
    /// The AMD Display Library calls the colour management uses (atiadlxx.dll, present only with an
    /// AMD driver). Every call returns 0 (ADL_OK) on success.
    /// </summary>
    public static class ADL
    {
        private const string ADL_DLL = "atiadlxx.dll";

        [DllImport(ADL_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ADL_Display_ColorTemperatureSource_Get(int iAdapterIndex, int iDisplayIndex, ref Color_Control_Flags lpTempSource);

        [DllImport(ADL_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ADL_Display_EdidData_Get(int iAdapterIndex, int iDisplayIndex, ref ADLDisplayEDIDData lpEDIDData);

        [DllImport(ADL_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ADL_Display_RegammaR1_Set(int iAdapterIndex, int iDisplayIndex, ref ADLRegammaEx regamma);

        [DllImport(ADL_DLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ADL_Display_Gamut_Set(int iAdapterIndex, int iDisplayIndex, ADLGamutReference gamut, ref ADLGamutData lpSource);
    }

    /// <summary>
    /// One 256-byte EDID block of a display.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ADLDisplayEDIDData
    {
        public const int ADL_MAX_EDIDDATA_SIZE = 256;

        public int iSize;
        public int iFlag;
        public int iEDIDSize;
        public int iBlockIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ADL_MAX_EDIDDATA_SIZE)]
        public byte[] cEDIDData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] iReserved;

        /// <summary>
        /// Allocates the fixed arrays, which the marshaller needs at their declared size.
        /// </summary>
        public void Initialize()
        {
            cEDIDData = new byte[ADL_MAX_EDIDDATA_SIZE];
            iReserved = new int[4];
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ADLPoint
    {
        /// <summary>x chromaticity times 10000.</summary>
        public int X;
        /// <summary>y chromaticity times 10000.</summary>
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ADLGamutCoordinates
    {
        public ADLPoint Red;
        public ADLPoint Green;
        public ADLPoint Blue;
    }

    /// <summary>
    /// Which gamut a gamut call addresses.
    /// </summary>
    public enum ADL_Gamut_Type
    {
        ADL_GAMUT_REFERENCE_SOURCE = 1 << 0,
        ADL_GAMUT_REFERENCE_GLOBAL = 1 << 1
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ADLGamutReference
    {
        public ADL_Gamut_Type GamutRef;
    }

    /// <summary>
    /// Which parts of ADLGamutData are custom rather than predefined.
    /// </summary>
    [Flags]
    public enum ADL_Gamut_Data_Validity
    {
        ADL_GAMUT_DATA_CUSTOM_WHITEPOINT = 1 << 0,
        ADL_GAMUT_DATA_CUSTOM_GAMUT = 1 << 1
    }

    public enum ADL_Gamut
    {
        ADL_GAMUT_NTSC = 1 << 0,
        ADL_GAMUT_sRGB = 1 << 1,
        ADL_GAMUT_ADOBE_RGB = 1 << 2,
        ADL_GAMUT_QE_sRGB = 1 << 3
    }

    public enum ADL_White_Point
    {
        ADL_WHITEPOINT_5000K = 1 << 0,
        ADL_WHITEPOINT_6500K = 1 << 1,
        ADL_WHITEPOINT_7500K = 1 << 2,
        ADL_WHITEPOINT_9300K = 1 << 3
    }

    /// <summary>
    /// Gamut and white point; as in the driver, the predefined and custom forms share storage.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct ADLGamutData
    {
        [FieldOffset(0)] public int Feature;
        [FieldOffset(4)] public ADL_Gamut PredefinedGamut;
        [FieldOffset(4)] public ADLGamutCoordinates CustomGamut;
        [FieldOffset(28)] public ADL_White_Point PredefinedWhitePoint;
        [FieldOffset(28)] public ADLPoint CustomWhitePoint;
    }

    /// <summary>
    /// Which form an ADLRegammaEx carries.
    /// </summary>
    public enum ADL_Opaque_Regamma_Validity
    {
        ADL_OPAQUE_REGAMMA_DATA_R1_VALID = 1 << 0
    }

    /// <summary>
    /// Regamma ramp: red in 0-255, green in 256-511, blue in 512-767.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ADLRegammaRamp
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3 * 256)]
        public ushort[] gamma;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ADLRegammaEx
    {
        public int Feature;
        public ADLRegammaRamp gamma;
    }
}
