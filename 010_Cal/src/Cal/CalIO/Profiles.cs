using System;
using System.Collections.Generic;
using System.Linq;


using CalAppPlatform;



#nullable enable

namespace Cal.CalIO
{
    /// <summary>
    /// A model of the LUT profile.  It identifies the maximum range of the LUT, the legal range of the
    /// LUT, the black level, the white level, and what calibration step is going on (e.g. is this actually
    /// a grayscale interpolation LUT or is it a Primary color calibration LUT?)
    /// </summary>
    public class Profile_Description
    {
        // ------------------ Indices -------------------------------------
        /// <summary>
        /// This is the peak indexable value of the hardware LUT.
        /// </summary>
        public readonly short MaxIndex;

        /// <summary>
        /// The LUT value which begins the active picture area for this calibration path
        /// </summary>
        public readonly short MaxActivePointIndex;

        /// <summary>
        /// Same as MaxActivePointIndex but in %:  MaxValue = MaxActivePointIndex / MaxIndex;
        /// </summary>
        public readonly double MaxActivePoint_Val;

        /// <summary>
        /// MIn( MaxActivePointIndex, max-bit-of-the-display)
        /// </summary>
        public readonly short MaxCalibratedPointIndex;

        /// <summary>
        /// Same as MaxCalibratedPointIndex as a percent value
        /// </summary>
        public readonly double MaxCalibratedPoint_Val;

        /// <summary>
        /// 0% black for this path (video -vs- not-video)- max bit value for 0%
        /// </summary>
        public readonly short bit_0_Perc;

        /// <summary>
        /// Same as bit_0_Perc but as a percent value
        /// </summary>
        public readonly double bit_0_Perc_Val;

        /// <summary>
        /// 100% white (not peak white) for this path (video -vs- not-video)- max bit value for 100%
        /// </summary>
        public readonly short bit_100_Perc;

        /// <summary>
        /// same as bit_100_Perc but as a percent value
        /// </summary>
        public readonly double bit_100_Perc_Val;

        public readonly bool Is8Bit;

        public readonly bool IsVideo;

        /// <summary>
        /// Where this hardware LUT deviates from 45 degrees
        /// </summary>
        public ushort[]? RawHardwarePoints { get; set; }

        /// <summary>
        /// True if this path is state of the FinalLUT prior to writing it, False if it is a GS-Interpolation
        /// path or a color calibration path.
        /// </summary>
        public bool FinalLutContainsBlack { get; set; }

        public CalAppPlatform.GrayscalePriorityInterpolationMethod GSInterpolationMethod { get; set; }

        /// <summary>
        /// This variable is provided so we can write IO messages during the construction of this 
        /// profile if desired.  Those messages are routed later to any progress updates that we
        /// subsequently wish to push/show.
        /// </summary>
        public string IO_Message { get; private set; }

        //----------------------------------------------------

        public Profile_Description( short maxIndex, short maxActivePointIndex, short maxCalibratedPointIndex, bool isVideo, bool is8Bit, string message )
        {
            Is8Bit = is8Bit;
            IsVideo = isVideo;

            // The maximum possible input value for this hardware device
            MaxIndex = maxIndex;

            // The hi level beyond which if luts deviate softly for highlight protection
            MaxActivePointIndex = maxActivePointIndex;
            MaxActivePoint_Val = GetValFromBit( maxActivePointIndex );

            // The hi level up to which we will calibrate.  This is the lesser of MaxActivePointIndex and the
            // maximum value of the bit-depth of the device.  I.e HDMI 8bit has maxBit=255, SDI has maxBit=1023.
            // MaxCalibratedPoints are used to scale PQ, Gamma, PureVideo, and Perc_100%MaxSignal
            MaxCalibratedPointIndex = maxCalibratedPointIndex;
            MaxCalibratedPoint_Val = GetValFromBit( maxCalibratedPointIndex );

            // This defaults to true. Interpolation and colour paths are expected to clear it after
            // construction.
            FinalLutContainsBlack = true;

            // Video levels put 0% and 100% at 16 and 235 in 8 bit, or 64 and 940 in 10 bit. PC
            // levels use the full range.
            if( isVideo )
            {
                // Video Levels
                bit_0_Perc = is8Bit ? ( short ) 16 : ( short ) 64;
                bit_100_Perc = is8Bit ? ( short ) 235 : ( short ) 940;
            }
            else
            {
                // PC Levels
                bit_0_Perc = 0;
                bit_100_Perc = is8Bit ? ( short ) 255 : ( short ) 1023;
            }

            bit_0_Perc_Val = GetValFromBit( bit_0_Perc );
            bit_100_Perc_Val = GetValFromBit( bit_100_Perc );

            IO_Message = message;
            GSInterpolationMethod = GrayscalePriorityInterpolationMethod.Performance;
        }

        //----------------------------------------------------

        public double GetValFromBit( short bit )
        {
            return Utility.GetPercentActualFromBit( bit, Is8Bit );
        }

        //----------------------------------------------------

        private ushort[] InitAvailableIndexes( short minIndex, short maxIndex )
        {
            // The array covers minIndex to maxIndex inclusive, so it has maxIndex - minIndex + 1
            // entries.
            var retVal = new ushort[maxIndex - minIndex + 1];

            // Init the LUT coordinates
            for( ushort i = 0; i < retVal.Length; i++ )
                retVal[i] = ( ushort ) ( minIndex + i );

            return retVal;
        }

    }

    internal class ProfilesUtilities
    {
        /// <summary>
        /// Returns seven near-black targets in this order: black, then red, green and blue, then
        /// the three two-channel mixes. All are derived from the measured minimum reading.
        /// </summary>
        public static List<INN_Node> BuildSimpleBlackBottomCube( TargetingInfo targetInfo )
        {
            double peakY = targetInfo.PeakY;

            // Black is expressed as a negative fraction of peak. For example, MinY 0.05 with PeakY
            // 100 gives -0.0005, which is then scaled to a LUT level.
            double scaledMin = -targetInfo.MinY / peakY;

            var minXYZ = new XYZ( targetInfo.Log.MinReading.X, targetInfo.Log.MinReading.Y, targetInfo.Log.MinReading.Z );

            var rgbLevel = RetargetLutManager.ScaleLinearToLUT( new LinearRGB( scaledMin, scaledMin, scaledMin ), targetInfo.Perc0_Value, targetInfo.Perc100_Value ).Item1;

            Formulas.XYZtoRGB_( minXYZ.X / peakY, minXYZ.Y / peakY, minXYZ.Z / peakY, targetInfo.DisplayNativeGamut, out double redLevel, out double greenlevel, out double blueLevel );

            // The measured black's XYZ, normalised by peak, is split into per-channel linear RGB
            // levels in the native gamut. These levels seed the near-black primary and secondary
            // targets.
            var targetRedXYZ = new XYZ( Formulas.RGBtoXYZ_( new LinearRGB( redLevel, 0.00000000001, 0.00000000001 ), targetInfo.DisplayNativeGamut, peakY ), peakY );
            var targetGreenXYZ = new XYZ( Formulas.RGBtoXYZ_( new LinearRGB( 0.00000000001, greenlevel, 0.00000000001 ), targetInfo.DisplayNativeGamut, peakY ), peakY );
            var targetBlueXYZ = new XYZ( Formulas.RGBtoXYZ_( new LinearRGB( 0.00000000001, 0.00000000001, blueLevel ), targetInfo.DisplayNativeGamut, peakY ), peakY );

            var targetCyanXYZ = new XYZ( Formulas.RGBtoXYZ_( new LinearRGB( 0.00000000001, greenlevel, blueLevel ), targetInfo.DisplayNativeGamut, peakY ), peakY );
            var targetYellowXYZ = new XYZ( Formulas.RGBtoXYZ_( new LinearRGB( redLevel, 0.00000000001, blueLevel ), targetInfo.DisplayNativeGamut, peakY ), peakY );
            var targetMagentaXYZ = new XYZ( Formulas.RGBtoXYZ_( new LinearRGB( redLevel, greenlevel, 0.00000000001 ), targetInfo.DisplayNativeGamut, peakY ), peakY );
            // Despite its name, this holds Perc0_Value, so the "full" channels of these near-black
            // nodes sit at the 0% signal level.
            double val100PercentBit = targetInfo.Perc0_Value;
            var blacklevelTargetNode = AddRGB_basedNode( rgbLevel, rgbLevel, rgbLevel, 0.00000000001, 0.00000000001, 0.00000000001, targetInfo );

            var redTargetNode = AddRGB_basedNode( val100PercentBit, rgbLevel, rgbLevel, targetRedXYZ.X, targetRedXYZ.Y, targetRedXYZ.Z, targetInfo );
            var greenTargetNode = AddRGB_basedNode( rgbLevel, val100PercentBit, rgbLevel, targetGreenXYZ.X, targetGreenXYZ.Y, targetGreenXYZ.Z, targetInfo );
            var blueTargetNode = AddRGB_basedNode( rgbLevel, rgbLevel, val100PercentBit, targetBlueXYZ.X, targetBlueXYZ.Y, targetBlueXYZ.Z, targetInfo );

            var cyanTargetNode = AddRGB_basedNode( rgbLevel, val100PercentBit, val100PercentBit, targetCyanXYZ.X, targetCyanXYZ.Y, targetCyanXYZ.Z, targetInfo );
            var yellowTargetNode = AddRGB_basedNode( val100PercentBit, rgbLevel, val100PercentBit, targetYellowXYZ.X, targetYellowXYZ.Y, targetYellowXYZ.Z, targetInfo );
            var magentaTargetNode = AddRGB_basedNode( val100PercentBit, val100PercentBit, rgbLevel, targetMagentaXYZ.X, targetMagentaXYZ.Y, targetMagentaXYZ.Z, targetInfo );

            return new List<INN_Node> { blacklevelTargetNode, redTargetNode, greenTargetNode, blueTargetNode, cyanTargetNode, yellowTargetNode, magentaTargetNode };
        }

        public static SignalBasedNode AddRGB_basedNode( double inputR, double inputG, double inputB, double X, double Y, double Z, TargetingInfo targetingInfo )
        {
            var retVal = new SignalBasedNode( inputR, inputG, inputB, targetingInfo );
            retVal.SetValues( X, Y, Z, ColorspaceLUT_LookUpSpace.XYZ, ColorspaceLUT_IndexDirection.ViaSignal );
            return retVal;
        }
    }

    public class TargetingInfo
    {
        #region ------------ Public Variables ------------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// The bit depth of the output of this display
        /// </summary>
        public readonly bool Is8Bit;

        /// <summary>
        /// True if this display is natively in video levels.
        /// </summary>
        public readonly bool IsVideoLevels;

        //----------------------------------------------------

        /// <summary>
        /// The Zero percent luminance bit (for instance 8&10bit Video Levels 0% is 16 and 64)
        /// </summary>
        public readonly ushort Perc0_Bit;
        public readonly double Perc0_Value;

        /// <summary>
        /// The max luminance bit (for instance 8&10bit Video Levels 100% is 235 and 940
        /// </summary>
        public readonly ushort Perc100_Bit;
        public readonly double Perc100_Value;

        /// <summary>
        /// The bit depth of peak luminance (100% max signal)
        /// </summary>
        public readonly ushort Peak_Bit;

        /// <summary>
        /// The value of the peak value %
        /// </summary>
        public readonly double Peak_Value;

        /// <summary>
        /// The percentage of peak white in the given Video/PC Digits
        /// </summary>
        public readonly double Peak_Percent;

        /// <summary>
        /// The log giving rise to this target information
        /// </summary>
        public readonly DisplayCharacterization Log;

        /// <summary>
        /// The native gamut of the display to be calibrated
        /// </summary>
        public readonly CalGamut DisplayNativeGamut;

        /// <summary>
        /// The measured black to be targeted according to targetting measurements
        /// </summary>
        public readonly double MinY;

        public readonly double ReferenceY;

        /// <summary>
        /// The peak luminance of the display
        /// </summary>
        public readonly double PeakY;

        /// <summary>
        /// The maximum luminance of a measurement on the display
        /// becuase displays don't always measure at peak on 100% white
        /// meas (check)
        /// </summary>
        public readonly double MaxMeasuredY;

        public readonly IOptions TargetOptions;

        public readonly XYZ BlackReading;
        public readonly bool IsAbsoluteGamma;

        #endregion

        //----------------------------------------------------

        public TargetingInfo( DisplayCharacterization DisplayData, bool outputIs8Bit, bool outputIsVideo, IOptions targetOptions )
        {
            Is8Bit = outputIs8Bit;
            IsVideoLevels = outputIsVideo;
            IsAbsoluteGamma = targetOptions.GammaController is IFixedLuminanceEOTF;

            // Start with the _Perc* Variables --------------------------------
            Perc0_Bit = ( ushort ) Utility.GetBitFromPercent( 0, Is8Bit, IsVideoLevels );
            Perc0_Value = Utility.GetPercentActualFromBit( Perc0_Bit, Is8Bit );
            Perc100_Bit = ( ushort ) Utility.GetBitFromPercent( 100d, Is8Bit, IsVideoLevels );
            Perc100_Value = Utility.GetPercentActualFromBit( Utility.GetBitFromPercent( 100.0, Is8Bit, IsVideoLevels ), Is8Bit );

            // Peak_Bit is converted to the output bit depth. Going from 10 bit to 8 bit drops the
            // two low bits, for example 940 >> 2 = 235.
            if( DisplayData.Is8Bit == outputIs8Bit )
            {
                Peak_Bit = DisplayData.Peak_Bit;
            }
            else if( DisplayData.Is8Bit )
            {
                Peak_Bit = Utility.Shift_8Bit_To_10Bit( DisplayData.Peak_Bit );
            }
            else
            {
                Peak_Bit = ( ushort ) ( DisplayData.Peak_Bit >> 2 );
            }
            Peak_Value = Utility.GetPercentActualFromBit( Peak_Bit, Is8Bit );
            Peak_Percent = Utility.GetPercentActualFromBit( Peak_Bit, Is8Bit, IsVideoLevels );

            // References the original LUT that was derived from the character file ---
            Log = DisplayData;
            DisplayNativeGamut = DisplayData.NativeGamut;

            PeakY = DisplayData.PeakReading.Y;
            // MinY uses the measured black when UseMeasuredBlack is set, and otherwise the
            // configured black level target.
            MinY = targetOptions.UseMeasuredBlack ? DisplayData.MinReading.Y : targetOptions.BlackLevelTarget;
            TargetOptions = targetOptions;
            BlackReading = new XYZ( Log.MinReading.X, Log.MinReading.Y, Log.MinReading.Z );

            // If the reference white's luminance can be derived at the target white point, calYn
            // replaces the raw peak reading. Otherwise PeakReading.Y is used.
            if( GamutPeakWhiteCalculator.TryCalculateReferenceY( new PointD( TargetOptions.GamutCoordinates.White.x, TargetOptions.GamutCoordinates.White.y ), 1.0, Log, out double calYn ) )
            {
                if( TargetOptions.GammaController is IFixedLuminanceEOTF fixedEotf )
                {
                    ReferenceY = fixedEotf.SignalPercToNits( 1 );
                    // In the fixed luminance case the reference is the EOTF's nits at full signal,
                    // and PeakY is kept 1% below the attainable peak.
                    PeakY = calYn * 0.99;
                }
                else
                {
                    // In relative gamma cases the reference luminance is set 2% below the value
                    // the gamma controller derives.
                    ReferenceY = TargetOptions.GammaController.GetReferenceY_FromPeakY( Peak_Percent / 100, calYn, MinY ) * 0.98;
                }
            }
            else
            {
                if( TargetOptions.GammaController is IFixedLuminanceEOTF fixedEotf )
                {
                    ReferenceY = fixedEotf.SignalPercToNits( 1.0 );
                    PeakY *= 0.99;
                }
                else
                {
                    ReferenceY = TargetOptions.GammaController.GetReferenceY_FromPeakY( Peak_Percent / 100, PeakY, MinY ) * 0.98;
                }
            }
        }

        /// <summary>
        /// Targets from given black and peak luminance, with peak white at 100% signal; log, when
        /// given, supplies the native gamut and the black reading.
        /// </summary>
        public TargetingInfo( bool is8Bit, bool isVideo, double minY, double peakY, IOptions targetOptions, DisplayCharacterization log )
        {
            Is8Bit = is8Bit;
            IsVideoLevels = isVideo;
            IsAbsoluteGamma = targetOptions.GammaController is IFixedLuminanceEOTF;
            Perc0_Bit = ( ushort ) Utility.GetBitFromPercent( 0, Is8Bit, IsVideoLevels );
            Perc0_Value = Utility.GetPercentActualFromBit( Perc0_Bit, Is8Bit );
            Perc100_Bit = ( ushort ) Utility.GetBitFromPercent( 100d, Is8Bit, IsVideoLevels );
            Perc100_Value = Utility.GetPercentActualFromBit( Perc100_Bit, Is8Bit );
            Peak_Bit = Perc100_Bit;
            Peak_Value = Perc100_Value;
            Peak_Percent = Utility.GetPercentActualFromBit( Peak_Bit, Is8Bit, IsVideoLevels );
            Log = log;
            DisplayNativeGamut = log?.NativeGamut;
            BlackReading = log == null ? default(XYZ) : new XYZ( log.MinReading.X, log.MinReading.Y, log.MinReading.Z );
            MinY = minY;
            PeakY = peakY;
            MaxMeasuredY = peakY;
            TargetOptions = targetOptions;
            if( TargetOptions.GammaController is IFixedLuminanceEOTF fixedEotf )
            {
                ReferenceY = fixedEotf.SignalPercToNits( 1.0 );
            }
            else
            {
                ReferenceY = TargetOptions.GammaController.GetReferenceY_FromPeakY( Peak_Percent / 100, PeakY, MinY );
            }
        }

        /// <summary>
        /// Create a set of targets that are within the calibration gamut
        /// </summary>
        /// <param name="targetVals"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        public virtual Dictionary<UInt64, INN_Node> GenerateTargets( ushort[] targetVals, IEnumerable<CubeLUT_Point> points, GamutEdgeDescription edgeInfo, TargetingMode mode, out ushort minTarget, out ushort maxTarget, ref XnYnZn_xy red, ref XnYnZn_xy green, ref XnYnZn_xy blue )
        {
            var grays = new List<ushort>();
            var peakOutOfGamutGrays = new List<ushort>();
            var retVal = new Dictionary<UInt64, INN_Node>();

            // maxTarget is computed first because both the range filter and the peak primary test
            // depend on it.
            maxTarget = GetPeakTargetBit();

            foreach( var point in points )
            {
                ushort redIndex = point.RedIndex, greenIndex = point.GreenIndex, blueIndex = point.BlueIndex;

                // Only add RGBValues that are cal points
                if( redIndex >= Perc0_Bit && redIndex <= maxTarget && greenIndex >= Perc0_Bit && greenIndex <= maxTarget && blueIndex >= Perc0_Bit && blueIndex <= maxTarget )
                {
                    var isPrimaryPoint = TestPeakPrimary( redIndex, greenIndex, blueIndex, maxTarget, out var color );
                    var isGrayscale = redIndex == greenIndex && greenIndex == blueIndex;

                    // Track this before any adjustments are made.  For new identity below peak values, we're
                    // going to scale gamut to actual value, so we need this sitting around
                    if( isGrayscale )
                        grays.Add( redIndex );

                    // Make Nodes
                    if( mode == TargetingMode.FullGamut || ( mode == TargetingMode.GrayscaleOnly && isGrayscale ) || ( mode == TargetingMode.GrayscaleAndPeakPrimary && ( isGrayscale || isPrimaryPoint ) ) )
                    {
                        var node = new ColorValueBasedNode( ( short ) redIndex, ( short ) greenIndex, ( short ) blueIndex, this );
                        // Dictionary.Add throws if two points share the same ValueIndex, so the
                        // incoming points must not repeat an RGB triple.
                        retVal.Add( node.ValueIndex, node );

                        var xyz = node.GetLookUpCoords( ColorspaceLUT_LookUpSpace.XnYnZn, ColorspaceLUT_IndexDirection.ViaMeasured  );
                        var xy  = node.GetLookUpCoords( ColorspaceLUT_LookUpSpace.xyY, ColorspaceLUT_IndexDirection.ViaMeasured );

                        if( !IsInGamut( edgeInfo, new XnYnZn( xyz.Item1, xyz.Item2, xyz.Item3 ), out XnYnZn remappedPoint ) )
                        {
                            if( isGrayscale )
                                peakOutOfGamutGrays.Add( redIndex );
                            // update corresponding nnlut line
                            node.SetValues( remappedPoint.Xn, remappedPoint.Yn, remappedPoint.Zn, ColorspaceLUT_LookUpSpace.XnYnZn, ColorspaceLUT_IndexDirection.ViaSignal );
                            xy = node.GetLookUpCoords( ColorspaceLUT_LookUpSpace.xyY, ColorspaceLUT_IndexDirection.ViaMeasured );
                            // Only peak primaries that had to be remapped update the ref red,
                            // green or blue values. In-gamut primaries leave the caller's values
                            // untouched.
                            switch( color )
                            {
                                case PeakPrimaryColor.Red:
                                    red = new XnYnZn_xy( remappedPoint.Xn, remappedPoint.Yn, remappedPoint.Zn );
                                    break;
                                case PeakPrimaryColor.Green:
                                    green = new XnYnZn_xy( remappedPoint.Xn, remappedPoint.Yn, remappedPoint.Zn );
                                    break;
                                case PeakPrimaryColor.Blue:
                                    blue = new XnYnZn_xy( remappedPoint.Xn, remappedPoint.Yn, remappedPoint.Zn );
                                    break;
                                default:
                                    break;

                            }
                        }

                        IsInGamut( edgeInfo, new XnYnZn( xyz.Item1, xyz.Item2, xyz.Item3 ), out XnYnZn remappedPointV2 );
                    }
                }
            }

            grays.Sort();
            peakOutOfGamutGrays.Sort();

            //  Identifies the first index of a bit-value wherein the native display intensity is
            //  greater than the slider opened to peak intensity setting.
            minTarget = Perc0_Bit;
            // The trim below runs only when at least two grays are out of gamut. A single
            // out-of-gamut gray leaves minTarget at Perc0_Bit.
            if( peakOutOfGamutGrays.Count > 1 )
            {
                int peakOutOfGamutGraysMaxIndex_inTargetGraysList = grays.IndexOf( peakOutOfGamutGrays.Max() );
                int startOfPossibleGamutPoints;
                // The start index is rounded onto an even position in the sorted gray list,
                // skipping past the highest out-of-gamut gray. For example, index 3 gives
                // ((3+1)/2+1)*2 = 6, and index 4 gives (4/2+1)*2 = 6.
                if( ( peakOutOfGamutGraysMaxIndex_inTargetGraysList % 2 ) == 1 )
                {
                    startOfPossibleGamutPoints = ( ( peakOutOfGamutGraysMaxIndex_inTargetGraysList + 1 ) / 2 + 1 ) * 2;
                }
                else
                {
                    startOfPossibleGamutPoints = ( peakOutOfGamutGraysMaxIndex_inTargetGraysList / 2 + 1 ) * 2;
                }

                // If the rounded start runs past the end of the gray list, there is no gray left
                // to start from, so calibration is aborted.
                if( startOfPossibleGamutPoints > ( grays.Count - 1 ) )
                {
                    throw new ApplicationException( "An error has occurred and this calibration must terminate.  We're sorry.\r\n\r\nThis specific failure (#763) is associated with invalid colorimetric data.\r\nIt's been observed \r\n - when the camera time delay is too short\r\n - when using YUV10-based frame buffers in Pattern Source\r\n\r\nIf you encounter this message, please be sure to let us know about it.\r\n\r\nThanks,\r\n\r\nsupport@vendor.example" );
                }

                minTarget = grays[startOfPossibleGamutPoints];

                // The keys are copied first because removing entries while enumerating the
                // dictionary itself would throw.
                var keys = retVal.Keys.ToList();
                // remove all nodes that are below the gamut and not part of the bottom volume black cube
                foreach( var key in keys )
                {
                    Colorspace.DecodeIndexRGB( key, out ushort r, out ushort g, out ushort b );
                    // The pure black node at Perc0_Bit on every channel is always kept. Other
                    // nodes are removed only when all three channels lie below minTarget.
                    if( key != Colorspace.EncodeRGB_Index( Perc0_Bit, Perc0_Bit, Perc0_Bit ) && ( r < minTarget && g < minTarget && b < minTarget ) )
                        retVal.Remove( key );
                }
            }

            return retVal;
        }

        private enum PeakPrimaryColor
        {
            NotPrimary,
            Red,
            Green,
            Blue
        };

        public ushort GetPeakTargetBit()
        {
            // With a fixed luminance EOTF, the peak bit follows from the nits target, either the
            // measured PeakY or the WhiteLevelTarget option, rather than from the display's
            // Peak_Bit.
            if( TargetOptions.GammaController is IFixedLuminanceEOTF fixedEotf )
            {
                double signalPerc;
                if( TargetOptions.UseMeasuredWhite )
                {
                    signalPerc = fixedEotf.NitsToSignalPerc( PeakY );
                }
                else
                {
                    signalPerc = fixedEotf.NitsToSignalPerc( TargetOptions.WhiteLevelTarget );
                }

                return ( ushort ) Utility.GetBitFromPercent( signalPerc * 100, Is8Bit, IsVideoLevels );
            }

            return Peak_Bit;
        }

        /// <summary>
        /// A peak primary has one channel at maxCalVal and the other two at Perc0_Bit. Every other
        /// combination is NotPrimary.
        /// </summary>
        private bool TestPeakPrimary( ushort redIndex, ushort greenIndex, ushort blueIndex, ushort maxCalVal, out PeakPrimaryColor color )
        {
            if( redIndex == maxCalVal && greenIndex == Perc0_Bit && blueIndex == Perc0_Bit )
            {
                color = PeakPrimaryColor.Red;
                return true;
            }

            if( redIndex == Perc0_Bit && greenIndex == maxCalVal && blueIndex == Perc0_Bit )
            {
                color = PeakPrimaryColor.Green;
                return true;
            }

            if( redIndex == Perc0_Bit && greenIndex == Perc0_Bit && blueIndex == maxCalVal )
            {
                color = PeakPrimaryColor.Blue;
                return true;
            }

            color = PeakPrimaryColor.NotPrimary;
            return false;
        }

        /// <summary>
        /// Returns true when the target's chromaticity lies inside the primary triangle at its
        /// luminance. On false, remappedPoint holds the pulled-in XnYnZn.
        /// </summary>
        private static bool IsInGamut( GamutEdgeDescription edgeInfo, XnYnZn target, out XnYnZn remappedPoint )
        {
            double red_x, red_y, green_x, green_y, blue_x, blue_y;

            // Targets at or below the gamut's minimum Yn are always reported as out of gamut and
            // snap to the measured minimum point, whatever their chromaticity.
            if( target.Yn <= edgeInfo.MinPoint.Yn )
            {
                var minXnYnZn = edgeInfo.MinPoint;
                remappedPoint = new XnYnZn( minXnYnZn.Xn, minXnYnZn.Yn, minXnYnZn.Zn );
                return false;
            }

            // Above the highest measured primary sample, the last edge chromaticity is held
            // instead of extrapolated. Below it, x and y are interpolated by Yn.
            if( target.Yn > edgeInfo.RedList.Last().Item2.Yn )
            {
                red_x = edgeInfo.RedList.Last().Item2.x;
                red_y = edgeInfo.RedList.Last().Item2.y;
            }
            else
            {
                red_x = edgeInfo.Red_x.Interpolate( target.Yn );
                red_y = edgeInfo.Red_y.Interpolate( target.Yn );
            }

            if( target.Yn > edgeInfo.GreenList.Last().Item2.Yn )
            {
                green_x = edgeInfo.GreenList.Last().Item2.x;
                green_y = edgeInfo.GreenList.Last().Item2.y;
            }
            else
            {
                green_x = edgeInfo.Green_x.Interpolate( target.Yn );
                green_y = edgeInfo.Green_y.Interpolate( target.Yn );
            }

            if( target.Yn > edgeInfo.BlueList.Last().Item2.Yn )
            {
                blue_x = edgeInfo.BlueList.Last().Item2.x;
                blue_y = edgeInfo.BlueList.Last().Item2.y;
            }
            else
            {
                blue_x = edgeInfo.Blue_x.Interpolate( target.Yn );
                blue_y = edgeInfo.Blue_y.Interpolate( target.Yn );
            }
            // These interpolation results are not assigned. Only the red, green and blue edges
            // shape the triangle test.
            if( target.Yn <= edgeInfo.WhiteList.Last().Item2.Yn )
            {
                edgeInfo.White_x.Interpolate( target.Yn );
                edgeInfo.White_y.Interpolate( target.Yn );
            }

            XnYnZn_xy targetXY = new XnYnZn_xy( target.Xn, target.Yn, target.Zn );
            if( !PlaneCalc.PointInTriangle( new PointD( targetXY.x, targetXY.y ), new PointD( red_x, red_y ), new PointD( green_x, green_y ), new PointD( blue_x, blue_y ) ) )
            {
                // The centroid of the interpolated primary triangle serves as the inside reference
                // for each edge test in GetAdjusted_xy.
                var center = new double[] { ( red_x + green_x + blue_x ) / 3, ( red_y + green_y + blue_y ) / 3 };
                var p = new double[] { targetXY.x, targetXY.y };
                p = GetAdjusted_xy( p, new double[] { red_x, red_y }, new double[] { blue_x, blue_y }, new double[] { green_x, green_y }, center );
                p = GetAdjusted_xy( p, new double[] { green_x, green_y }, new double[] { blue_x, blue_y }, new double[] { red_x, red_y }, center );
                p = GetAdjusted_xy( p, new double[] { blue_x, blue_y }, new double[] { red_x, red_y }, new double[] { green_x, green_y }, center );
                // The xy of the remapped point is rebuilt with the target's own Yn, so only
                // chromaticity changes and luminance is kept.
                Formulas.XZ( p[0], p[1], target.Yn, out double Xn, out double Zn );
                remappedPoint = new XnYnZn( Xn, target.Yn, Zn );
                return false;
            }

            // For an in-gamut target, remappedPoint is a default value and must not be used by the
            // caller.
            remappedPoint = default( XnYnZn );
            return true;
        }

        /// <summary>
        /// Pulls one xy point back across a single triangle edge (edge1-edge2). Three calls, one
        /// for each edge, bring a point outside the triangle onto or inside its boundary.
        /// </summary>
        private static double[] GetAdjusted_xy( double[] current, double[] opposing, double[] edge1, double[] edge2, double[] center )
        {
            var cur_x = current[0];
            var cur_y = current[1];
            var cen_x = center[0];
            var cen_y = center[1];
            var e1_x = edge1[0];
            var e1_y = edge1[1];
            var e2_x = edge2[0];
            var e2_y = edge2[1];
            // Sign test: the product of the two line-side values is positive only when the point
            // and the centroid lie on the same side of the edge1-edge2 line. In that case the
            // point is already inside that edge and is returned unchanged.
            var d = ( ( e1_y - e2_y ) * ( cur_x - e1_x ) + ( e2_x - e1_x ) * ( cur_y - e1_y ) ) * ( ( e1_y - e2_y ) * ( cen_x - e1_x ) + ( e2_x - e1_x ) * ( cen_y - e1_y ) );
            if( d > 0 )
            {
                return current;
            }

            // The point is moved along the line from the opposing vertex through the current
            // point. When there is no intersection, for instance with parallel lines, the point is
            // left as it is.
            var intersect = LineCalc.GetLineIntersect( current, opposing, edge1, edge2, false );
            if( intersect == null )
            {
                return current;
            }

            var dx = current[0] - center[0];
            var dy = current[1] - center[1];
            // The intersection is taken only when it lies closer to the centroid than the current
            // point, so the point is only ever pulled inward and never pushed out.
            if( ( ( intersect[0] - center[0] ) * ( intersect[0] - center[0] ) ) + ( ( intersect[1] - center[1] ) * ( intersect[1] - center[1] ) ) < ( ( dx * dx ) + ( dy * dy ) ) )
            {
                return intersect;
            }

            return current;
        }
    }

    /// <summary>
    /// The luminance a display reaches at a white chromaticity with its measured primaries.
    /// </summary>
    public static class GamutPeakWhiteCalculator
    {
        /// <summary>
        /// Solves the primaries' mix (black removed) for the chromaticity and scales it until the
        /// first channel is full; referenceY is that white's luminance times Yn. False when the
        /// chromaticity is outside the primaries or the readings are missing or degenerate.
        /// </summary>
        public static bool TryCalculateReferenceY(PointD white_xy, double Yn, DisplayCharacterization log, out double referenceY)
        {
            referenceY = 0;
            if (log?.RedReading == null || log.GreenReading == null || log.BlueReading == null || white_xy.Y <= 0)
                return false;
            IXYZ black = log.MinReading ?? new XYZ(0, 0, 0);
            double[,] primaries = new double[,]
            {
                { log.RedReading.X - black.X, log.GreenReading.X - black.X, log.BlueReading.X - black.X },
                { log.RedReading.Y - black.Y, log.GreenReading.Y - black.Y, log.BlueReading.Y - black.Y },
                { log.RedReading.Z - black.Z, log.GreenReading.Z - black.Z, log.BlueReading.Z - black.Z },
            };
            Formulas.CreateInverseMatrix(primaries, out double[,] inverse);
            Formulas.XZ(white_xy.X, white_xy.Y, 1.0, out double X, out double Z);
            var mix = Formulas.MultiplyByMatrix(inverse, X, 1.0, Z);
            double max = Math.Max(mix.Item1, Math.Max(mix.Item2, mix.Item3));
            double min = Math.Min(mix.Item1, Math.Min(mix.Item2, mix.Item3));
            if (!(max > 0) || min < 0 || double.IsInfinity(max))
                return false;
            referenceY = (1.0 / max + black.Y) * Yn;
            return true;
        }
    }
}
