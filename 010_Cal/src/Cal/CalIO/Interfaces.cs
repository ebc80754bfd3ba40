using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Media;
using System.Xml;

using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml.Serialization;
using CalAppPlatform;


namespace Cal.CalIO
{
    #region Interfaces

    #region IOptions

    #region IOptionsChainComponents

    /// <summary>
    /// Options component that can contain child options. Contains methods to create child options. 
    /// </summary>
    public interface IOptionParent : IOptions, ICalDataSourceProvider, IOptionsForIO
    {

        /// <summary>
        /// Creates a new isolated chain component (no extra options bound to the new chain component, not able to alter the parent)
        /// </summary>
        /// <returns></returns>
        IOptionParent GetChildOptions(String name);

        /// <summary>
        /// Overload that also names which properties the child keeps locally and which it isolates
        /// from the parent.
        /// </summary>
        IOptionParent GetChildOptions(String name, IEnumerable<PropertyInfo> PropsToMakeLocal, IEnumerable<PropertyInfo> PropsToIsolate);
    }
    #endregion


    /// <summary>
    /// A provider of calibration options. i.e. hosting window, fixture manager, etc
    /// Also responsible for serializing as an XML options item
    /// </summary>
    public interface IOptions : IOptionsForIO, ICalDataSourceProvider, IDisposable, INotifyPropertyChanged, IEquatable<IOptions>
    {
        event PropertyChangedEventHandler ColorSpacePropertyChanged;
        string Name { get; }

        new IUI_OptionsSource UI_Options { get; }
        IRGB_XYZ_Converter TargetsConverter { get; set; }
        ReadOnlyCollection<CalLevels> AvailableGrayscaleLevels { get; }
        ReadOnlyCollection<CalLevels> AvailableGrayscaleTwoPoint { get; }
        ReadOnlyCollection<CalLevels> AvailableGrayscaleClipping { get; }
        CalLevels SelectedGrayscaleLevels { get; set; }
        ReadOnlyCollection<Cal.CalIO.SourceSaturationDescription> AvailableSaturationLevels { get; }
        Cal.CalIO.SourceSaturationDescription SaturationLevels { get; set; }
        IBaseSaturationSource SaturationSource { get; }
        bool UseConstantSautrationLuminance { get; set; }
        bool UseConstantSautrationLuminanceEnabled { get; }
        double AmbientOffset_X { get; set; }
        double AmbientOffset_Y { get; set; }
        double AmbientOffset_Z { get; set; }
        double AmbientOffset_Y_Fl { get; set; }
        double AmbientOffset_Y_Unit { get; set; }
        double ScreenOffset_x { get; set; }
        double ScreenOffset_y { get; set; }
        double ScreenOffset_Y { get; set; }
        new double GamutLevel { get; set; }
        ReadOnlyCollection<double> AvailableGamutLevels { get; }
        int GamutBit { get; }
        ReadOnlyCollection<CalLevels> AvailableGamutRampLevels { get; }
        CalLevels SelectedGamutRampLevels { get; set; }
        new CalGamut GamutCoordinates { get; set; }
        WhitePoints GamutWhitePoint { get; set; }
        double GamutWhitePoint_x { get; set; }
        double GamutWhitePoint_y { get; set; }
        double GamutWhitePoint_CCT { get; set; }
        GamutPrimarySet GamutPrimaries { get; set; }
        bool GamutUseNativeGamma { get; set; }
        int HistoryPointCount { get; set; }
        HistoryLabelTypes HistoryPointLabel { get; set; }
        double Gamma { get; set; }
        double MasteringMin { get; set; }
        double MasteringMax { get; set; }
        GammaFormulas GammaFormula { get; set; }
        GammaFormulas ConvertToFormula { get; set; }
        new IGammaFormula GammaController { get; }
        CustomGammaSpline CustomGamma { get; set; }
        new bool UseMeasuredBlack { get; set; }
        new bool AdjustBlackToTarget { get; set; }
        new double BlackLevelTarget { get; set; }
        double BlackLevelTargetFl { get; set; }
        double BlackLevelTargetUnit { get; set; }
        new bool UseMeasuredWhite { get; set; }
        new double WhiteLevelTarget { get; set; }
        double WhiteLevelTargetFl { get; set; }
        double WhiteLevelTargetUnit { get; set; }
        double DisplaySurround { get; set; }
        double DisplaySurroundFl { get; set; }
        double DisplaySurroundUnit { get; set; }
        new bool IsVideoLevels { get; set; }
        bool IsVideoLevelsOptionEnabled { get; }
        new bool Is8Bit { get; set; }
        bool BitDepthOptionEnabled { get; }
        int BlackLevel { get; }
        int WhiteLevel { get; }
        bool CC_IncludeBlack { get; set; }
        bool CC_IncludeClassic { get; set; }
        bool CC_IncludeFullSat { get; set; }
        bool CC_IncludeSG { get; set; }
        bool CC_IncludeVideo { get; set; }
        bool CC_IncludeCustom { get; set; }
        bool CC_IncludeComponentColors { get; set; }
        ReadOnlyCollection<CustomColorDefinitionSet> CC_AvailableCustomSets { get; }
        CustomColorDefinitionSet CC_CustomSet { get; set; }
        string CGT_Patchset_CSV { get; set; }
        ReadOnlyCollection<RunType> AvailableUniformityRunTypes { get; }
        RunType UniformityRunType { get; set; }
        int UniformityRows { get; set; }
        int UniformityColumns { get; set; }
        ReadOnlyCollection<CubeDescription_XML> AvailableCubeDescriptions { get; }
        CubeDescription_XML SelectedCubeDescription { get; set; }
        ICubeDescription SelectedCubeController { get; }

        bool TrySetProperty(string propertyName, string value);
        void SetFromTargets(FullColorspaceTargets targets);
        XML_Options_Data GetSerializedData();
        bool RestoreSerializedData(XML_Options_Data PersistedData);
    }

    /// <summary>
    /// Implemented by owners of an options instance; OptionsChanging fires before Options is
    /// replaced and OptionsChanged after.
    /// </summary>
    public interface IOptionsProvider
    {
        IOptions Options { get; }

        event EventHandler OptionsChanging;
        event EventHandler OptionsChanged;
    }

    /// <summary>
    /// Catalog of the gamuts, level families, cube descriptions, gammas and color sets that options
    /// can pick from.
    /// </summary>
    interface IOptionsDataSource
    {
        event EventHandler SupportedLevelsUpdated;
        event EventHandler SupportedGamutsUpdated;

        ReadOnlyCollection<CalGamut> SupportedGamuts { get; }
        ReadOnlyCollection<CalGamut> SupportedDolbyVisionGamuts { get; }
        ReadOnlyCollection<CalLevelsFamily> SupportedLevelOptions { get; }
        ReadOnlyCollection<CubeDescription_XML> SupportedCubeDescriptions { get; }
        ReadOnlyCollection<CustomGammaSpline> SupportedGammas { get; }
        ReadOnlyCollection<CustomColorDefinitionSet> CustomColorSets { get; }

        /// <summary>
        /// The Add methods return a bool, so callers should check it rather than assume the item
        /// joined the matching Supported collection.
        /// </summary>
        bool AddGamma(CustomGammaSpline newGamma);
        bool AddColorSet(CustomColorDefinitionSet newColorSet);
        bool AddColorGamut(CalGamut newGamut);
        bool AddLevelFamily(CalLevelsFamily newLevelFamily);
    }
    #endregion


    #region IGammaFormula
    /// <summary>
    /// Gamma Formula controller, responsible for gamma calculations
    /// </summary>
    public interface IGammaFormula : INotifyPropertyChanged
    {

        #region Properties


        /// <summary>
        /// Gets an enum of the gamma forumula this class is implementing
        /// </summary>
        GammaFormulas GammaFormulaType { get; }
       

        #endregion //Properties

        #region Methods

        /// <summary>
        /// Calculates the OE value from linear stimulus / luminace values
        /// </summary>
        /// <param name="linearLight"></param>
        /// <param name="minY"></param>
        /// <param name="maxY"></param>
        /// <returns></returns>
        double OETF(double linearLight, double minY, double maxY);

        /// <summary>
        /// Gets the EOTF at a given percent stimulus using a min and max linear stimulus value
        /// </summary>
        /// <param name="stimulusPercent"></param>
        /// <param name="minY"></param>
        /// <param name="maxY"></param>
        /// <returns></returns>
        double EOTF(double stimulusPercent, double minY, double maxY);

        /// <summary>
        /// Works back from a measured stimulus luminance and the black level to the reference Y
        /// that the formula would produce.
        /// </summary>
        double GetReferenceY_FromPeakY(double stimulusPercent, double stimulusY, double minY);

        /// <summary>
        /// Calculates the gamma alculation at a given OE level
        /// </summary>
        /// <param name="linearLight"></param>
        /// <param name="stimulusPercent"></param>
        /// <param name="minY"></param>
        /// <param name="maxY"></param>
        /// <returns></returns>
        double PointGamma(double linearLight, double stimulusPercent, double minY, double maxY);

        /// <summary>
        /// Backs out an OE/ST Value that would produce the given point gamma
        /// </summary>
        /// <param name="stimulusPercent"></param>
        /// <param name="pointGamma"></param>
        /// <param name="minY"></param>
        /// <param name="maxY"></param>
        /// <returns></returns>
        double LinearizePointGamma(double stimulusPercent, double pointGamma, double minY, double maxY);

        #endregion

        #region Mirrored Properties

        /// <summary>
        /// Nullable so a formula can report that measured black does not apply, as distinct from
        /// true or false.
        /// </summary>
        Nullable<bool> UsesMeasuredBlack { get; }
        bool IsLuminancePriority { get; }
        bool IsHDR { get; }

        /// <summary>
        /// The mirrored flags let callers branch on formula behavior without checking
        /// GammaFormulaType.
        /// </summary>
        bool IsRGB_Scalar { get; }
        #endregion
    }



    /// <summary>
    /// A Gamma Formula which uses a Surround value
    /// </summary>
    public interface IGammaSurround
    {

        #region Properties

        /// <summary>
        /// Gets or Sets the ambient surround (a value between 0.0 and 1.0)
        /// </summary>
        double Surround { get; set; }

        #endregion //Properties
    }



    #endregion //IGammaFormula


    #region Xyz_Converter

    /// <summary>
    /// A Convert between LinearRGB and XYZ spaces
    /// </summary>
    public interface IRGB_XYZ_Converter : INotifyPropertyChanged
    {
        /// <summary>
        /// Gives the target XYZ for a stimulus once the formula is scaled between the target black
        /// and white luminance.
        /// </summary>
        XnYnZn GetTargetXYZ_FromStimulus(StimulusRGB rgbInput, double targetMinY, double targetMaxY);
      
        /// <summary>
        /// Linear RGB is the hub: stimulus RGB reaches XYZ only by going through linear RGB.
        /// </summary>
        XnYnZn Convert_LinearRGB_To_XYZ(LinearRGB rgb);
        LinearRGB Convert_XYZ_To_LinearRGB(XnYnZn input);

        StimulusRGB Convert_LinearRGB_To_StimulusRGB(LinearRGB input);
        LinearRGB Convert_StimulusRGB_To_LinearRGB(StimulusRGB input);
    }
    #endregion

    #region Gamut Converters

    /// <summary>
    /// Basic interface for gamut conversion. 
    /// </summary>
    public interface IGamutConversionSpace
    {
        /// <summary>
        /// Property to test before running conversions. Some calculations need to be solved before conversions can be run.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Check IsValid before calling these, since the space may need solving before conversions
        /// can run.
        /// </summary>
        LinearRGB GetRGB(IXnYnZn xyzn);
        /// <summary>
        /// maxY scales the result to absolute luminance; the reverse call GetRGB takes no such
        /// value.
        /// </summary>
        IXnYnZn GetXYZ(LinearRGB linearRGB, double maxY);
    }
    #endregion

    #region MeasureCollection Interfaces

    /// <summary>
    /// List of measurements from a given calibration.
    /// Similar protocol as a List<MeasureDataPoint> with the addition of a MeasurementPropertyChanged event
    /// </summary>
    public interface IMeasureCollection : IList
    {
        /// <summary>
        /// Event thrown whenever a measurement is updated
        /// </summary>
        event PropertyChangedEventHandler MeasurementPropertyChanged;

        /// <summary>
        /// Raised when items are added or removed, separately from MeasurementPropertyChanged,
        /// which covers edits to existing items.
        /// </summary>
        event NotifyCollectionChangedEventHandler CollectionChanged;
      
    }
    #endregion

    #region IIndexedColorDataSet

    /// <summary>
    /// A DataSet of color details indexed to an item
    /// </summary>
    public interface IIndexedColorDataSet : INotifyPropertyChanged
    {
        /// <summary>
        /// Each index should come from AvailableIndexes.
        /// </summary>
        ushort RedIndex { get; set; }
        ushort GreenIndex { get; set; }
        ushort BlueIndex { get; set; }

        ushort[] AvailableIndexes { get; }

        /// <summary>
        /// Turns on or off the use of each channel's indexed data.
        /// </summary>
        bool RedActive { get; set; }
        bool GreenActive { get; set; }
        bool BlueActive { get; set; }

    }
    #endregion



    #region IL_XY_CH

    /// <summary>
    /// L*xy*CH calculations
    /// </summary>
    public interface IL_XY_CH
    {
        /// <summary>
        /// Gets the CIE L*
        /// </summary>
        double L { get; }

        /// <summary>
        /// Gets the CIE x*
        /// </summary>
        double X { get; }

        /// <summary>
        /// Gets the CIE y*
        /// </summary>
        double Y { get; }

        /// <summary>
        /// Gets the CIE C*
        /// </summary>
        double C { get; }

        /// <summary>
        /// Gets the CIE Hue
        /// </summary>
        double H { get; }
    }
    #endregion


    #region ISegmentedDataSet

    /// <summary>
    /// For files with a Luminance and Chroma Data, similar to a Cube Active Analysis. 
    /// </summary>
    public interface ISegmentedDataSet : INotifyPropertyChanged
    {
        /// <summary>
        /// SelectedSegment should be one of the Segments.
        /// </summary>
        ReadOnlyCollection<DataSetSegment> Segments { get; }
        DataSetSegment SelectedSegment { get; set; }
    }
    #endregion




    #region IHardwareConsumer
    /// <summary>
    /// Any consumer of hardware components
    /// </summary>
    public interface IHardwareConsumer : INotifyPropertyChanged
    {
        /// <summary>
        /// Latest response from each hardware role; consumers raise PropertyChanged when these are
        /// set.
        /// </summary>
        MeterHardwareResponse MeterResponse { get; set; }
        SourceHardwareResponse SourceResponse { get; set; }
        DisplayHardwareResponse DisplayResponse { get; set; }

        IOptions Options { get; }

        /// <summary>
        /// True while a hardware operation is running for this consumer.
        /// </summary>
        bool HardwareInIO { get; }

      
    }
    #endregion

    #region IOptionsForIO

    /// <summary>
    /// Read-only view of the settings that hardware IO and target calculations use.
    /// </summary>
    public interface IOptionsForIO
    {
        CalGamut GamutCoordinates { get; }
        bool UseMeasuredBlack { get; }
        bool AdjustBlackToTarget { get; }
        bool UseMeasuredWhite { get; }
        IGammaFormula GammaController { get; }
        /// <summary>
        /// Black and white targets pair with UseMeasuredBlack and UseMeasuredWhite, which choose
        /// between measured and target levels.
        /// </summary>
        double BlackLevelTarget { get; }
        double WhiteLevelTarget { get; }

        double GamutLevel { get; }
        bool Is8Bit { get; }
        bool IsVideoLevels { get; }

        IUI_OptionsSource UI_Options { get; }
    }

    /// <summary>
    /// User-facing run settings. MultiPassCount matters only when AllowMultiPass is set.
    /// </summary>
    public interface IUI_OptionsSource : INotifyPropertyChanged
    {
        bool AllowMultiPass { get; }
        int MultiPassCount { get; }
        double MaxDeltaE { get; }
        bool AdaptiveReads { get; }
        bool SameSessionRangeFinderOffsets { get; }
        bool ShowInformationPages { get; }
        bool Overscan { get; }

        bool SV_8_Bit { get; }

        bool UseSoftwareCMF { get; }
        ColorMatchingFunction SPD_ConversionMode { get; }
        StimulusUnits StimulusUnit { get; }
        LumaUnits LumaUnit { get; }
        double CubeLuminanceHeadRoomLimit { get; }
        bool DisplayWhiteOnStart { get; }
        bool AutoAdvance { get; }
        bool PatternAutoSense { get; }
        bool EnablePatternInsertion { get; }
        bool EnablePatternInsertion_PCount { get; }
        UniformityReadDirections UniformityReadDirection { get; }
        int DataSetSegmentSize { get; }
    } 
    
    #endregion

     #region Commands

    #endregion //Commands

    #region Source Patterns


    #endregion //Source Patterns

    #region IGamutSingleCommand

    /// <summary>
    /// An ICommand for gamut calibrations
    /// </summary>
    public interface IGamutSingleCommand : IComposableCalibrationSingleCommand
    {
        /// <summary>
        /// Tells which color and which adjustment mode this command targets.
        /// </summary>
        CMS_CommandType CommandControlType { get; }
        GamutColor CommandColor { get; }

        RunType GamutRunType { get; }


        void SetPointDescription(String description);
    }

    interface IGamutHSLSingle : IGamutSingleCommand
    {
        /// <summary>
        /// Takes the current HSL and updates it in place with this command's correction.
        /// </summary>
        void GetChange(ref double currentHue, ref double currentSaturation, ref double currentLuminance);
    }

    interface IGamutRGBSingle : IGamutSingleCommand
    {
        /// <summary>
        /// Same contract as the HSL form, but in RGB.
        /// </summary>
        void GetChange(ref double currentR, ref double currentG, ref double currentB);
    }
    #endregion

    #region IGamutTopDescription

    /// <summary>
    /// An Action which will describe the peak
    /// </summary>
    public interface IGamutTopDescription
    {
        /// <summary>
        /// Peak white and each primary and secondary reading are available for working out the
        /// gamut top.
        /// </summary>
        IXYZ PeakReading { get; }
        IXYZ RedReading { get; }
        IXYZ GreenReading { get;}
        IXYZ BlueReading { get; }

        IXYZ CyanReading { get; }
        IXYZ MagentaReading { get; }
        IXYZ YellowReading { get; }
    }

    #endregion

    #region IGridDataSet

    /// <summary>
    /// A data set which describes and XY grid of rows and columns.
    /// </summary>
    public interface IGridDataSet
    {
        /// <summary>
        /// Keep the current row and column inside TotalRows and TotalCols.
        /// </summary>
        int CurrentRow { get; set; }
        int CurrentCol { get; set; }

        int TotalRows { get; }
        int TotalCols { get; }


    }
    #endregion
    
    #region IxyY

    /// <summary>
    /// Chromaticity with absolute Y; X and Z are derived from x, y and Y.
    /// </summary>
    public interface IxyY
    {
        double x { get; set; }
        double y { get; set; }
        double Y { get; set; }

        double X { get; }
        double Z { get; }

    }

    /// <summary>
    /// Normalized counterpart of IxyY, where Xn and Zn are derived from x, y and Yn.
    /// </summary>
    public interface IxyYn
    {
        double x { get; set; }
        double y { get; set; }
        double Yn { get; set; }

        double Xn { get; }
        double Zn { get; }
    } 
    #endregion

    #region IXYZ

    /// <summary>
    /// Equality is part of the contract so readings can be compared by value.
    /// </summary>
    public interface IXYZ : IEquatable<IXYZ>
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }

    public interface IXnYnZn : IEquatable<IXnYnZn>
    {
        double Xn { get; }
        double Yn { get; }
        double Zn { get; }
    }
    #endregion

    #region IGrayscaleSingleComponent

    /// <summary>
    /// A single grayscale level step that also offers the RGB plus gamma LUT adjustment.
    /// </summary>
    public interface IGrayscaleSingleComponent : IComposableCalibrationSingleCommand, I_RGB_G_Adjust
    {
        int Level { get; }
        string LevelLabel { get; }

        /// <summary>
        /// True when a channel cannot be lowered any further.
        /// </summary>
        bool ChannelBottomedOut { get; }

        GrayscaleLUTPoint PreviousLUT_Point { get; }

        /// <summary>
        /// The only settable history member, used to compare the next reading with the last.
        /// </summary>
        MeasureDataPoint PreviousDataPoint { get; set; }

        /// <summary>
        /// Number of measurements recorded for this level.
        /// </summary>
        int SetMeasuredCount { get; }

        /// <summary>
        /// Sets the delta E threshold for this step.
        /// </summary>
        void UpdateDeltaE_Threshold(double val);
        void SetMultiPass(bool allow);
        void ResetMeasurementHistory();

    }
    #endregion

    #region IMeasureDataPointInfo

    /// <summary>
    /// changes to the MDP object lost connection to measurement record keeper... hence this solution.
    /// </summary>
    public interface IMeasureDataPointInfo
    {
        /// <summary>
        /// Alt coordinate system that refers to the pattern's level in grayscale measurements.
        /// </summary>
        string Label { get; }

        /// <summary>
        /// Index of the pattern that produced the measurement.
        /// </summary>
        int PatternIndex { get; }

    }
    #endregion //IMeasureDataPointInfo

    #region ITimedCommand
    /// <summary>
    /// For long commands that report the time left.
    /// </summary>
    public interface ITimedCommand
    {
        TimeSpan TimeRemaining { get; }
    } 
    #endregion

    #region ISwatchDataSet

    /// <summary>
    /// Allow swatchbook type calibreationa nd data sets to show hard code colors in graph / UI.
    /// </summary>
    public interface ISwatchDataSet
    {
        /// <summary>
        /// One color per active data point, shown in graphs and the UI.
        /// </summary>
        System.Drawing.Color[] ActiveDataPointColors { get; }
    }
    #endregion





    #region ISpectralData

    /// <summary>
    /// Spectral readings taken at ReadWidth spacing under the measurement illuminant.
    /// </summary>
    public interface ISpectralData
    {
        Double ReadWidth { get; }
        Illuminant MeasurementIlluminant { get; }
        ReadOnlyCollection<WaveLengthData> Readings { get; }
        
        /// <summary>
        /// Clears the XYZ values derived from the spectral readings.
        /// </summary>
        void ClearXYZ();
        
        void SetChartingReads();
    }

    /// <summary>
    /// Raw spectral data together with its illuminant.
    /// </summary>
    public interface ISpectrumDataSource
    {
        Illuminant MeasurementIlluminant { get; }
        List<WaveLengthData> SpectrumData { get; }
    }

    #endregion

    #region IMasteringReferencedGamma

    /// <summary>
    /// Mastering luminance range used by gamma formulas that are referenced to it.
    /// </summary>
    public interface IMasteringReferencedGamma
    {
        double MasteringMin { get; set; }
        double MasteringMax { get; set; }
    }
    #endregion

    #region ICalDataSourceProvider

    #endregion

    #region IProfileBasedCal

    /// <summary>
    /// Calibration driven by a profile file at ProfilePath.
    /// </summary>
    public interface IProfileBasedCal
    {
        string ProfilePath { get; }
    }

    #endregion

    #region IHardwareConnectionResponse
    /// <summary>
    /// Connection status of a hardware device plus the last error code it reported.
    /// </summary>
    interface IHardwareConnectionResponse
    {
        HardwareConnectionStatus Status { get; }

        int LastErrorID { get; }
    } 
    #endregion


    #region I_MultiPoint_RGB_G_Adjust
    /// <summary>
    /// Like I_RGB_G_Adjust but also takes the level being adjusted; channelsToUpdate reports which
    /// LUT values changed.
    /// </summary>
    public interface I_MultiPoint_RGB_G_Adjust
    {
        void GetChange(int currentLevel, ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate);
    }
    #endregion

    #region I_RGB_Adjust
    /// <summary>
    /// Updates the three LUT values in place.
    /// </summary>
    public interface I_RGB_Adjust
    {
        void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal);
    }
    #endregion //I_RGB_Adjust

    #region I_RGB_G_Adjust
    public interface I_RGB_G_Adjust
    {
        /// <summary>
        /// The out parameter channelsToUpdate says which of the ref values the caller should apply.
        /// </summary>
        void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal, out LuminanceTypes channelsToUpdate);
    }
    #endregion

    #region I_CutsAndGains_Adjust
    
    /// <summary>
    /// Updates the high values (gains) and low values (cuts) per channel in place.
    /// </summary>
    public interface I_CutsAndGains_Adjust
    {
        void GetChange(ref double redHighVal, ref double greenHighVal, ref double blueHighVal,
                       ref double redLowVal, ref double greenLowVal, ref double blueLowVal);
    }

    #endregion

    #region ILuminanceRampCubeDetailDescription

    #endregion

    #region ILutSplineSource

    /// <summary>
    /// Supplies LUT changes interpolated from per-channel and luma splines for the current
    /// grayscale command.
    /// </summary>
    interface ILutSplineSource
    {
        IGrayscaleSingleComponent CurrentCommand { get; }

        MathNet.Numerics.Interpolation.IInterpolation RedSpline { get; }  

        MathNet.Numerics.Interpolation.IInterpolation GreenSpline { get; } 

        MathNet.Numerics.Interpolation.IInterpolation BlueSpline { get; } 

        MathNet.Numerics.Interpolation.IInterpolation LumaSpline { get; }

        void GetChange(ref double redLutVal, ref double greenLutVal, ref double blueLutVal, ref double gammaLutVal,  out LuminanceTypes channelsToUpdate);
       
 
    }

    /// <summary>
    /// Delegate for native gamma changes.
    /// </summary>
    public delegate void NativeGammaChangedHandler(object sender, NativeGammaChangedArg e);




    #endregion

    #region IColorspaceBuildDataSource

    /// <summary>
    /// Delegates for pattern cursor moves and run type changes.
    /// </summary>
    public delegate void PatternCursorEventHandler(object sender, PatternCursorEventArgs e);

    public delegate void RunTypeChangedEventHandler(object sender, RunTypeChangedEventArg e);
    #endregion

    #region IHardwareCubeCalibrateCommand
    /// <summary>
    /// Writes interpolated cube data into hardware LUT controls.
    /// </summary>
    interface IHardwareCubeCalibrateCommand
    {
        void SetInterpolatedData(CubeLUT_Control_DDC controlsToSet);
    }
    #endregion //IHardwareCubeCalibrateCommand

    #region IVirtualCubeCalibrateCommand
    /// <summary>
    /// Writes interpolated cube data into a virtual LUT.
    /// </summary>
    interface IVirtualCubeCalibrateCommand
    {
        void SetInterpolatedData(CubeLUT_Control_Virtual controlsToSet);
    } 
    #endregion

    #region INN_Node
    /// <summary>
    /// One LUT node: a signal triplet with its index, and an output value triplet with its index.
    /// </summary>
    public interface INN_Node
    {
        ulong SignalIndex { get; }
        short SignalR { get; }
        short SignalG { get; }
        short SignalB { get; }
        ulong ValueIndex { get; }
        short ValueR { get; }
        short ValueG { get; }
        short ValueB { get; }

        /// <summary>
        /// Lookup space and index direction decide how the stored triplets are mapped before they
        /// are returned or written.
        /// </summary>
        Tuple<double, double, double> GetLookUpCoords(ColorspaceLUT_LookUpSpace lookupSpace, ColorspaceLUT_IndexDirection lookupDirection);
        Tuple<double, double, double> GetValues(ColorspaceLUT_LookUpSpace lookupSpace, ColorspaceLUT_IndexDirection lookupDirection);
        void SetValues(double value1, double value2, double value3, ColorspaceLUT_LookUpSpace lookupSpace, ColorspaceLUT_IndexDirection lookupDirection);

    }
    #endregion

    #region IMetadataContents
    /// <summary>
    /// An Object which can be used as dynamic metadata packet contents
    /// </summary>
    internal interface IMetadataContents
    {

        #region Methods

        /// <summary>
        /// Returns an array of bytes used for serializing this instance or null if the instance does not require serialization
        /// </summary>
        /// <returns></returns>
        byte[] GetBytes();

        #endregion 
    } 
    #endregion  

    #region IMultiRunDataSet
    /// <summary>
    /// Navigation over several runs; each move returns false when it cannot go to the requested
    /// run.
    /// </summary>
    public interface IMultiRunDataSet
    {
        bool GotoFirstRun();

        bool PrevRun();

        bool NextRun();

        bool GotoLastRun();

        bool GotoRun(int runIndex);

        int CurrentRunIndex { get; }
    } 
    #endregion

    #region INumericFieldValue
    /// <summary>
    /// Basic interface for a field value containing a numeric value
    /// </summary>
    public interface INumericFieldValue : IFieldValue, INotifyPropertyChanged
    {

        #region Properties

        /// <summary>
        /// The field value expressed as a double.
        /// </summary>
        double ValueAsDouble { get; }

        #endregion 


    } 
    #endregion

    #region IRangeControl
    /// <summary>
    /// Numeric control bounded by Min and Max that steps by Increment.
    /// </summary>
    interface IRangeControl
    {
        double Min { get; }
        double Max { get; }
        double Increment { get; }
        double Value { get; set; }
        double IsDirty { get; }
    } 
    #endregion

    #region ISourceIOCommand
    public interface IIOCommandAction
    {

        #region Properties

        /// <summary>
        /// Tells which IO path runs the command.
        /// </summary>
        IOCommandTypes CommandType { get; } 
        #endregion 
    } 
    #endregion

    #endregion

}
