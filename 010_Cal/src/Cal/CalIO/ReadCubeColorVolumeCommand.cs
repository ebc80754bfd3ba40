/*
 * Measures a display's color volume. Init installs a luminance-ramp cube description and reads
 * white; DoIO then builds a list of RGB points (a ramp along the primaries and secondaries, the
 * outer shell of a grid, or a caller-given set), registers them with the selected cube controller,
 * reads them all with the meter, and updates the data set's volumes unless the run was cancelled.
 * Points travel as encoded RGB indexes and are repacked into 32-bit cube indexes for reading. The
 * data set's filtered points are frozen for the read and thawed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class ReadCubeColorVolumeCommand : MeterCommand
    {
        /// <summary>
        /// Steps per channel from black to peak, used by the ramp and shell generators; it is 0 for
        /// a fixed set.
        /// </summary>
        private int numOfPoints;
        private ColorVolReadType readType;
        /// <summary>
        /// Encoded RGB indexes to read; the list constructor sets them, and DoIO generates them for
        /// RampUp and Shell.
        /// </summary>
        private List<ulong> dynamicPoints;

        /// <summary>
        /// Of the three constructors, only this one sets ForceBlackAfterRead; maxLuminance stays
        /// NaN.
        /// </summary>
        public ReadCubeColorVolumeCommand(ColorVolReadType readType, int numOfPoint) : this(readType, numOfPoint, double.NaN)
        {
            ForceBlackAfterRead = true;
        }

        /// <summary>
        /// NaN unless a caller supplies it; passed unchanged to UpdateVolumes.
        /// </summary>
        double maxLuminance = double.NaN;

        public ReadCubeColorVolumeCommand(ColorVolReadType readType, int numOfPoints, double maxLuminance) : base(RunType.Cube, MeterCommandTypes.ReadVolume)
        {
            this.readType = readType;
            this.numOfPoints = numOfPoints;
            this.maxLuminance = maxLuminance;
        }

        /// <summary>
        /// Uses the FixedSet read type, so DoIO reads cubePoints unchanged instead of generating
        /// points.
        /// </summary>
        public ReadCubeColorVolumeCommand(List<ulong> cubePoints, double maxLuminance) : this(ColorVolReadType.FixedSet, 0, maxLuminance)
        {
            dynamicPoints = cubePoints;
        }

        /// <summary>
        /// Expects exactly one context. Init replaces options.SelectedCubeDescription and reads
        /// white before the points are read. For any read type other than RampUp or Shell,
        /// dynamicPoints must already hold the points.
        /// </summary>
        public void DoIO(CalMeter[] meters, CubeDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts)
        {
            if (theContexts.Length != 1)
                throw new Exception("Only 1 context at a time for a cube volume run.");

            Init(options, theContexts[0]);

            if (readType == ColorVolReadType.RampUp || readType == ColorVolReadType.Shell)
            {
                // Code value for 100% at the current bit depth and level range, shared by both
                // generators as the top of each channel.
                var peak = (ushort)Utility.GetBitFromPercent(100, options.Is8Bit, options.IsVideoLevels);


                if (readType == ColorVolReadType.RampUp)
                    dynamicPoints = GenerateRampVolumePoints(options, peak);

                else if (readType == ColorVolReadType.Shell)
                    dynamicPoints = GenerateShellVolumePoints(options, peak);
            }

            ((options.SelectedCubeController as LuminanceRampCubeDescription)).AddDynamicPoints(dynamicPoints);

            List<int> indexes = new List<int>();
            ushort red, green, blue;
            // Each encoded index is decoded into its channels and repacked into the 32-bit form
            // passed to the meter agent.
            foreach (ulong i in dynamicPoints)
            {
                Colorspace.DecodeIndexRGB(i, out red, out green, out blue);
                indexes.Add(CubeCollection.PackTo32Bit(red, green, blue));
            }

            // Volumes are cleared before reading, and the filtered points are pinned to this list
            // during the read; the thaw at the end runs even when the run was cancelled.
            data[0].ResetVolumes();
            data[0].FreezeFilteredPoints(dynamicPoints);
            if (!IOConductor.ContextIOCancled(theContexts))
                Meter_IO_Agent.ReadMultipleControlPattern(theContexts, indexes.ToArray(), meters, data, source, new ReadTypeInfo(ReadTypes.XYZ, options.UI_Options.UseSoftwareCMF), options, userPrompt, true, true, false);

            //UPDATE VOLUMES:
            if (!theContexts[0].IOCancled)
            {
                // Volumes are recomputed only for a run that was not cancelled, from maxLuminance
                // (NaN by default) and the same point list.
                data[0].UpdateVolumes(maxLuminance, dynamicPoints);
            }

            data[0].ThawFilteredPoints();
        }

        /// <summary>
        /// Ramp set: black first, then for each step the six one- and two-channel colors at that
        /// level over black, then for each interior step the colors with one or two channels at
        /// peak and the rest at that level, and peak white last. Example with black 0, peak 255 and
        /// numOfPoints 3: steps are 0, 128, 255, giving black, 12 points for 128 and 255, 6 fill
        /// points for 128, then white, 20 in all.
        /// </summary>
        private List<ulong> GenerateRampVolumePoints(IOptions options, UInt16 peakBit)
        {
            // numOfPoints must be at least 1, because steps[0] is written before the loop.
            UInt16[] steps = new ushort[numOfPoints];
            List<ulong> points = new List<ulong>();
            List<ulong> fill2 = new List<ulong>();
            List<ulong> finalPoints = new List<ulong>();
            UInt16 blackBit = (ushort)Utility.GetBitFromPercent(0d, options.Is8Bit, options.IsVideoLevels);
            steps[0] = blackBit;
            for (int i = 1; i < numOfPoints; i++)
            {
                double perc = ((double)i / ((double)numOfPoints - 1));
                // Math.Round defaults to rounding halves to even, so 127.5 becomes 128 and 126.5
                // becomes 126.
                UInt16 bitValue = (ushort)Math.Round(((double)peakBit - blackBit) * perc + blackBit);
                steps[i] = bitValue;
                points.AddRange(new ulong[]{
                    Colorspace.EncodeRGB_Index(bitValue, blackBit, blackBit),
                    Colorspace.EncodeRGB_Index(blackBit, bitValue, blackBit),
                    Colorspace.EncodeRGB_Index(blackBit, blackBit, bitValue),
                    Colorspace.EncodeRGB_Index(blackBit, bitValue, bitValue),
                    Colorspace.EncodeRGB_Index(bitValue, blackBit, bitValue),
                    Colorspace.EncodeRGB_Index(bitValue, bitValue, blackBit) });
                // Levels strictly between black and peak also get the colors that have peak in one
                // or two channels.
                if (perc != 0 && perc != 1)
                    fill2.AddRange(new ulong[]{
                    Colorspace.EncodeRGB_Index(peakBit, bitValue, bitValue),
                    Colorspace.EncodeRGB_Index(bitValue, peakBit, bitValue),
                    Colorspace.EncodeRGB_Index(bitValue, bitValue, peakBit),
                    Colorspace.EncodeRGB_Index(bitValue, peakBit, peakBit),
                    Colorspace.EncodeRGB_Index(peakBit, bitValue, peakBit),
                    Colorspace.EncodeRGB_Index(peakBit, peakBit, bitValue)});
            }
            finalPoints.Add(Colorspace.EncodeRGB_Index(blackBit, blackBit, blackBit));
            finalPoints.AddRange(points);
            finalPoints.AddRange(fill2);
            finalPoints.Add(Colorspace.EncodeRGB_Index(peakBit, peakBit, peakBit));
            return finalPoints;
        }

        /// <summary>
        /// Orders shell points by their largest channel, then by channel sum, then by the red,
        /// green and blue differences. Example: (255,0,0) sorts after (128,128,128) because its
        /// largest channel is higher, even though its sum is lower.
        /// </summary>
        private class ShellPoint : IComparable
        {

            ushort red;
            ushort green;
            ushort blue;
            public ulong index;
            public ShellPoint(ushort r, ushort g, ushort b)
            {
                red = r;
                green = g;
                blue = b;
                index = Colorspace.EncodeRGB_Index(r, g, b);
            }
            public int CompareTo(object obj)
            {
                ShellPoint point = obj as ShellPoint;
                if (point != null)
                {
                    var Sum = (ulong)(red + green + blue);
                    var Max = (ushort)Math.Max(red, Math.Max(green, blue));
                    var objSum = (ulong)(point.red + point.green + point.blue);
                    var objMax = (ushort)Math.Max(point.red, Math.Max(point.green, point.blue));
                    var redDiff = (red - point.red);
                    var greenDiff = (green - point.green);
                    var blueDiff = (blue - point.blue);


                    if (Max > objMax) return 1;
                    if (Max < objMax) return -1;

                    if (Sum > objSum) return 1;
                    if (Sum < objSum) return -1;
                   
                    // The raw channel difference is returned rather than -1 or 1; only its sign
                    // matters to sorting.
                    if ( redDiff != 0) return redDiff;
                    if(greenDiff != 0) return greenDiff;
                    return blueDiff;
                }
                else
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Walks an n×n×n grid of levels from black to peak and keeps only the points with at least
        /// one channel at black or peak, which lie on the cube's surface. With distinct levels that
        /// is n³ − (n−2)³ points; for example n 3 keeps 26 of 27, dropping only the centre.
        /// </summary>
        private List<ulong> GenerateShellVolumePoints(IOptions options, UInt16 peakBit)
        {
            List<ShellPoint> finalPoints = new List<ShellPoint>();
            UInt16 blackBit = (ushort)Utility.GetBitFromPercent(0d, options.Is8Bit, options.IsVideoLevels);
            
            for (int i = 0; i < numOfPoints; i++)
            {
                double perc = ((double)i / ((double)numOfPoints - 1));
                UInt16 iPoint = (ushort)Math.Round(((double)peakBit - blackBit) * perc + blackBit);
                for (int j = 0; j < numOfPoints; j++)
                {
                    perc = ((double)j / ((double)numOfPoints - 1));
                    UInt16 jPoint = (ushort)Math.Round(((double)peakBit - blackBit) * perc + blackBit);
                    for (int k = 0; k < numOfPoints; k++)
                    {
                        perc = (double)k / ((double)numOfPoints - 1);
                        UInt16 kPoint = (ushort)Math.Round((double)(peakBit - blackBit) * perc + blackBit);
                        //On Shell
                        if (iPoint == blackBit || iPoint == peakBit ||
                            jPoint == blackBit || jPoint == peakBit ||
                            kPoint == blackBit || kPoint == peakBit)
                        {
                            finalPoints.Add(new ShellPoint(iPoint, jPoint, kPoint));
                        }
                    }
                }
            }
            // CompareTo returns 0 only for identical channels, so the order stays fully determined
            // even though List.Sort is not stable.
            finalPoints.Sort();
            

            return (from point in finalPoints
                    select point.index).ToList();
        }

        /// <summary>
        /// Reads the measured white at the white level, converts its Y to a signal percent on the
        /// current EOTF, and returns that percent as a code value rounded up. GammaController must
        /// implement IFixedLuminanceEOTF.
        /// </summary>
        private void AdjustTargetsForFixedEOTF(CubeDataSet[] data, IOptions options, out ushort peakMeasuredBit)
        {
            //Where is the measured white?
            int whitePoint = CubeCollection.PackTo32Bit((ushort)options.WhiteLevel, (ushort)options.WhiteLevel, (ushort)options.WhiteLevel);
            var white = data[0].GetSingleMeasure(whitePoint);

            //Where is that on the CURRENT EOTF (that needs to be fixed for volumes)
            double whiteSignalPercent = (options.GammaController as IFixedLuminanceEOTF).NitsToSignalPerc(white.Y) * 100;
            peakMeasuredBit = (ushort)Utility.GetBitFromPercent(whiteSignalPercent, options.Is8Bit, options.IsVideoLevels, RoundBitType.Cieling, false);
        }

        /// <summary>
        /// Installs a new luminance-ramp description whose pattern mask marks only the white and
        /// black levels, with 256 entries for 8-bit or 1024 for 10-bit, then reads the white
        /// pattern into the context's cube data unless the context is cancelled.
        /// </summary>
        void Init(IOptions options, CalContext currentContext)
        {
            CubeDescription_XML des = new CubeDescription_XML();
            des.CubeType = CubeDescriptionTypes.LuminanceRampType;
            // A new GUID makes each run's description key unique.
            des.Key = "ColorVolMeasure" + Guid.NewGuid().ToString();
            des.LuminanceLevels = new CalLevels();
            des.LuminanceLevels.BitDepth = options.Is8Bit ? 8 : 10;
            des.LuminanceLevels.IsVideo = options.IsVideoLevels;
            des.LuminanceLevels.PatternMask = options.Is8Bit ? new System.Collections.BitArray(256, false) : new System.Collections.BitArray(1024, false);
            // WhiteLevel and BlackLevel must fall inside the mask size, or the BitArray indexer
            // throws.
            des.LuminanceLevels.PatternMask[options.WhiteLevel] = true;
            des.LuminanceLevels.PatternMask[options.BlackLevel] = true;
            options.SelectedCubeDescription = des;


            CalContext[] currentContexts = new CalContext[] { currentContext };
            if (!IOConductor.ContextIOCancled(currentContexts))
            {
                int packedPatBits = CubeCollection.PackTo32Bit((ushort)options.WhiteLevel, (ushort)options.WhiteLevel, (ushort)options.WhiteLevel);
                Meter_IO_Agent.ReadOneControlPattern(currentContexts, packedPatBits,
                                                                          new CalMeter[] { currentContext.Meter }, new CalDataSet[] { currentContext.Data.CubeData },
                                                                          currentContext.Source,
                                                                          new ReadTypeInfo(ReadTypes.XYZ, currentContext.Options.UI_Options.UseSoftwareCMF), currentContext.Options,
                                                                          currentContext.UserPrompt, true, true, true);
            }
        }

        double GetMaxY()
        {
            return 0;
        }
    }
}
