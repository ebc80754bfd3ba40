using System.Xml.Serialization;

using CalAppPlatform;

namespace Cal.CalIO
{
    #region Constants

    /// <summary>
    /// Limit shared by IO loops.
    /// </summary>
    public static class IO_Constants
    {
        public const int SafteyValve = 25;
    }

    /// <summary>
    /// Per-loop state carrying the current delta E.
    /// </summary>
    public struct LoopState
    {
        public double deltaE;
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Event delegates for meter and source IO.
    /// </summary>
    public delegate void MeterIOEventHandler(object sender, MeterIOEventArgs e);

    public delegate void SourceIOEventHandler(object sender, SourceIOEventArgs e);

    #endregion

    #region Enums

    /// <summary>
    /// The IO paths a command can take.
    /// </summary>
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
    /// These names stand in for counts 0 through 8. Seven_Offset follows Eight, so it equals 9, and
    /// Max is short.MaxValue.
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
    /// Backed by short, so any stored values must fit in a short.
    /// </summary>
    public enum LumaUnits : short
    {
        fL,
        cdm,
        fc,
        Lux
    }

    /// <summary>
    /// Tells which channels an adjustment changes; RGB_G means red, green, blue plus gamma.
    /// </summary>
    public enum LuminanceTypes
    {
        White,
        Mono,
        Red,
        Green,
        Blue,
        RGB_G,
        All
    }

    /// <summary>
    /// These values may be saved or compared by number, so add new members at the end.
    /// </summary>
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

    /// <summary>
    /// Reference jumps to the reference pattern instead of moving in order.
    /// </summary>
    public enum PatternCursorMoveType
    {
        First,
        Next,
        Prev,
        Last,
        Reference
    }

    public enum PatternShowTypes
    {
        DisplayNow,
        DisplayExceptLocal,
        HideLocal,
        HideAll,
        NoAction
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

    /// <summary>
    /// Sets what ends a profile run: elapsed time, point count, a threshold, or a minimum.
    /// </summary>
    public enum ProfileDLC_TerminationTypes
    {
        Time,
        Points,
        Threshold,
        Min
    }

    internal enum ReadTypes
    {
        XYZ,
        RGB,
        Spectrum,
        Y,
        AutoSense
    }

    public enum ReportHardwareType
    {
        Meter,
        Source,
        Display
    }

    /// <summary>
    /// How stimulus values are rounded to bits; RoundOn10Bit rounds at 10-bit precision.
    /// </summary>
    public enum RoundBitType
    {
        Round,
        Floor,
        Cieling,
        RoundToEven,
        RoundOn10Bit
    }

    /// <summary>
    /// None comes last, so it is not the default value of zero; a default RunType is GrayScale.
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
        None
    }

    /// <summary>
    /// NotSet is zero, so a default result means nothing has been decided yet.
    /// </summary>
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

    /// <summary>
    /// Units for showing stimulus levels, in percent, in code values at several bit depths, or in
    /// IRE.
    /// </summary>
    public enum StimulusUnits
    {
        percent,
        bit,
        bit10,
        bit12,
        IRE_NTSC,
        IRE_PAL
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

    /// <summary>
    /// Sets how far triplet patterns are supported.
    /// </summary>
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

    /// <summary>
    /// Native uses the display's own white point; Custom needs coordinates supplied elsewhere.
    /// </summary>
    public enum WhitePointTargets
    {
        D50,
        D55,
        D65,
        D75,
        D93,
        A,
        E,
        C,
        D_Cinema,
        OledJuddVosD65,
        Native,
        Custom
    }

    /// <summary>
    /// Tells how a color is written in XML.
    /// </summary>
    public enum XML_ColorDefitionType
    {
        RGB,
        XnYnZn,
        xyYn
    }

    #endregion
}
