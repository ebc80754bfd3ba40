/*
 * Declares the constants, event delegates and enums used by the calibration IO code, plus two
 * Utility conversions for stimulus code values. GetBitFromPercent scales a percent over the span
 * that GetRange gives for the bit depth and levels, adds the span's minimum, rounds it by the
 * RoundBitType and clamps it to 0 through GetMaxBit unless out-of-range results are allowed.
 * ShiftBitToUnit moves a code value between 8, 10 and 12 bit scales with two-bit shifts, passing
 * through a 10 bit form.
 */
using System;
using System.Xml.Serialization;

using CalAppPlatform;

namespace Cal.CalIO
{
    #region Constants

    public static class IO_Constants
    {
        public const int SafteyValve = 25;
    }

    /// <summary>
    /// Carries a single colour difference value, the deltaE.
    /// </summary>
    public struct LoopState
    {
        public double deltaE;
    }

    #endregion

    #region Delegates

    public delegate void MeterIOEventHandler(object sender, MeterIOEventArgs e);

    public delegate void SourceIOEventHandler(object sender, SourceIOEventArgs e);

    #endregion

    #region Enums

    public enum IOCommandTypes
    {
        MeterIO,
        PatternGenIO,
        DisplayIO,
        CancelIO,
        CompositeIO,
        ComboIO
    }

    public enum IlluminatTypes
    {
        A,
        C,
        D50,
        D55,
        D65,
        D75,
        E,
        F2,
        F7,
        F11
    }

    /// <summary>
    /// None through Eight equal their counts 0 to 8, Seven_Offset is 9, and Max is pinned to
    /// short.MaxValue (32767), so its value does not move if members are added before it.
    /// </summary>
    public enum InternalPointCounts
    {
        None,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Seven_Offset,
        Max = short.MaxValue
    }

    /// <summary>
    /// The short underlying type keeps these values within 16 bits wherever they are stored or
    /// cast.
    /// </summary>
    public enum LumaUnits : short
    {
        fL,
        cdm,
        fc,
        Lux
    }

    public enum LuminanceTypes
    {
        White,
        Mono,
        Red,
        Green,
        Blue,
        RGB_G,
        All,
        PointGamma,
        PointGammaRed,
        PointGammaGreen,
        PointGammaBlue
    }

    public enum MeterCommandTypes
    {
        NoRead,
        ReadOne,
        ReadAll,
        ReadContinuous,
        ReadY,
        ReadPrimaries,
        ReadSecondaries,
        ReadWhiteAndPrimaries,
        ReadWhiteAndSecondaries,
        ReadRamp,
        ReadMultiple,
        ReadQuadrant,
        Initialize,
        ReadAmbientOffsetFull,
        ReadAmbientOffsetLumaOnly,
        ReadNativeWhitepoint,
        ReadANSI,
        ReadWarmup,
        ReadVolume,
        ReadDolby,
        GrayScaleAnchorSearch,
        AnchorSearch,
        GrayScalePeakSearch,
        PeakSearch
    }

    public enum PatternCursorMoveType
    {
        First,
        Next,
        Prev,
        Last,
        Reference,
        /// <summary>
        /// These upper-case aliases share the values of First, Next, Prev and Last, so either
        /// spelling reaches the same switch case and the two compare equal.
        /// </summary>
        FIRST = First,
        NEXT = Next,
        BACK = Prev,
        LAST = Last
    }

    public enum PatternShowTypes
    {
        DisplayNow,
        DisplayExceptLocal,
        HideLocal,
        HideAll,
        NoAction,
        /// <summary>
        /// THIS, THIS_AND_PREVIOUS and DEFAULT all equal DisplayNow, and HIDE equals HideLocal, so
        /// code cannot tell these names apart at run time.
        /// </summary>
        THIS = DisplayNow,
        THIS_AND_PREVIOUS = DisplayNow,
        DEFAULT = DisplayNow,
        HIDE = HideLocal
    }

    public enum PlaneIntersectionType
    {
        Front,
        Back,
        Intersecting
    }

    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    public enum PowerLineStatus
    {
        Offline,
        Online,
        Unknown
    }

    public enum ProfileDLC_TerminationTypes
    {
        Time,
        Points,
        Threshold,
        Min
    }

    public enum ReadTypes
    {
        XYZ,
        RGB,
        Spectrum,
        Y,
        AutoSense,
        AMS
    }

    public enum ReportHardwareType
    {
        Meter,
        Source,
        Display
    }

    public enum RoundBitType
    {
        Round,
        Floor,
        Cieling,
        RoundToEven,
        RoundOn10Bit
    }

    /// <summary>
    /// Values follow declaration order, so inserting a member anywhere but the end renumbers every
    /// member after it.
    /// </summary>
    public enum RunType
    {
        GrayScale,
        Gamut,
        GamutLuminanceRamps,
        GamutSaturationRamps,
        Cube,
        ColorChecker,
        Uniformity,
        History,
        Spectrum,
        Specialty,
        CGT,
        None,
        AMS,
        Sync,
        Interactive,
        WorkflowNode,
        WF_7,
        White,
        Luminance_Verification,
        Gamma,
        Color,
        Set_Uniform,
        Saturation,
        Resolve,
        PointGamma,
        Fixed_Window_Set,
        ECIDS_Check,
        DEMO3,
        Color_HSV,
        ColorCheckerClassic,
        Staircase_256_Pt,
        Staircase_11_Pt,
        MeasuredUniformity,
        MeasuredGrayscale,
        Luminance,
        DisplayUniformity,
        CMS,
        CAL1D,
        CAL2D,
        CAL3D,
        Normal,
        SingleCalibrate,
        SingleGamutCalibrate,
        SingleSpectrumCalibrate,
        SingleCheck,
        ContinuousCalibrate,
        ContinuousCheck,
        SMARTCAL,
        SINGMEAS,
        Luminance_And_Uniformity,
        Grayscale_Verification,
        Gamma_Track_Verification,
        FIXEDCAL,
        EXTERNAL,
        END,
        DELTAE,
        Correlation,
        ColorSweep,
        CalCSMS,
        CUSTOMWP,
        CALIBRATE,
        BATCH
    }

    public enum ShowPatternResult
    {
        NotSet,
        NoAction,
        Read,
        Cancel,
        PatternNotShown
    }

    internal enum StandardDisplayControls
    {
        Brightness,
        Contrast,
        Color,
        Tint
    }

    public enum StimulusUnits
    {
        percent,
        bit,
        bit10,
        bit12,
        IRE_NTSC,
        IRE_PAL,
        LevelDAC,
        None
    }

    public enum TargetPlatform
    {
        Unknown,
        Windows,
        Xbox360,
        Zune
    }

    public enum TargetingMode
    {
        FullGamut,
        GrayscaleOnly,
        GrayscaleAndPeakPrimary
    }

    public enum TripletSupportTypes
    {
        None,
        Percent100,
        Percent109,
        FullTriplets
    }

    public enum UniformityReadDirections
    {
        TopToBottom,
        LeftToRight
    }

    public enum WhiteGammaAdjMode
    {
        Gamma,
        Balance,
        Monochrome,
        BalanceAndGamma,
        None
    }

    public enum XML_ColorDefitionType
    {
        RGB,
        XnYnZn,
        xyYn
    }

    #endregion

    /// <summary>
    /// The Utility conversions that take a RoundBitType or a StimulusUnits.
    /// </summary>
    public static partial class Utility
    {
        /// <summary>
        /// Code value of a stimulus percent with the given rounding, clamped to the bit depth.
        /// RoundOn10Bit rounds on the 10 bit scale and shifts down to 8 bit.
        /// </summary>
        public static int GetBitFromPercent(double percent, bool is8Bit, bool isVideo, RoundBitType roundType)
        {
            // Passes allowOutOfRange as false, so results from this overload are always clamped.
            return GetBitFromPercent(percent, is8Bit, isVideo, roundType, false);
        }

        public static int GetBitFromPercent(double percent, bool is8Bit, bool isVideo, RoundBitType roundType, bool allowOutOfRange)
        {
            // RoundOn10Bit clears the 8 bit flag here, so the range is built on the 10 bit scale
            // and is only brought down to 8 bit after rounding.
            bool on8Bit = is8Bit && roundType != RoundBitType.RoundOn10Bit;
            GetRange(on8Bit, isVideo, out int minValue, out double range);
            // For example, with a range of 1023 and a minimum of 0, 50 percent gives 511.5.
            double value = percent / 100.0 * range;
            int bits;
            switch (roundType)
            {
                case RoundBitType.Floor:
                    bits = (int)Math.Floor(value) + minValue;
                    break;
                case RoundBitType.Cieling:
                    bits = (int)Math.Ceiling(value) + minValue;
                    break;
                case RoundBitType.Round:
                    // AwayFromZero turns a midpoint such as 511.5 into 512.
                    bits = (int)Math.Round(value, MidpointRounding.AwayFromZero) + minValue;
                    break;
                case RoundBitType.RoundOn10Bit:
                    bits = (int)Math.Round(value, MidpointRounding.AwayFromZero) + minValue;
                    // The right shift by 2 divides by 4 and drops the remainder, so 512 on the 10
                    // bit scale becomes 128.
                    if (is8Bit)
                        bits >>= 2;
                    break;
                default:
                    // RoundToEven lands here and uses banker's rounding: 2.5 becomes 2 and 3.5
                    // becomes 4.
                    bits = (int)Math.Round(value, MidpointRounding.ToEven) + minValue;
                    break;
            }
            // With this flag set, the raw result is returned as is and may be negative or above
            // the depth's maximum code.
            if (allowOutOfRange)
                return bits;
            // The upper bound comes from is8Bit rather than on8Bit, so a RoundOn10Bit result on 8
            // bit is clamped to the 8 bit maximum after its shift.
            return Math.Max(0, Math.Min(GetMaxBit(is8Bit), bits));
        }

        /// <summary>
        /// A code value (8 bit when is8Bit, else 10 bit) on the bit depth of a bit unit; other
        /// units keep the code value.
        /// </summary>
        public static int ShiftBitToUnit(ushort bit, StimulusUnits unit, bool is8Bit)
        {
            // Puts the input on the 10 bit scale: an 8 bit 200 becomes 800, while a 10 bit input
            // is kept as it is.
            int tenBit = is8Bit ? bit << 2 : bit;
            switch (unit)
            {
                case StimulusUnits.bit:
                    // Both 200 on 8 bit and 800 on 10 bit give 200 here.
                    return tenBit >> 2;
                case StimulusUnits.bit10:
                    return tenBit;
                case StimulusUnits.bit12:
                    // 800 on the 10 bit scale becomes 3200 on the 12 bit scale.
                    return tenBit << 2;
                default:
                    // The original bit is returned here, not tenBit, so an 8 bit input stays on
                    // the 8 bit scale.
                    return bit;
            }
        }
    }
}
