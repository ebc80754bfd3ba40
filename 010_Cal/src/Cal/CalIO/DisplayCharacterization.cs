/*
 * Builds the characterization of a display from measurements in one of two ways. From a
 * calibration log, it copies the readings, native gamut and options, and turns calibration loops
 * and profile entries into points. From an XYZ data set, it sorts patches into black, white,
 * primary and secondary readings and checks for clipping near white when video levels are used. It
 * then derives a native gamut and a fresh options object. The RGB of each stored point is a
 * percentage of the full code range, and CharacterizationPoint pairs those drive values with a
 * measured XYZ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class DisplayCharacterization : IGamutTopDescription
    {
        public IOptions Options { get; private set; }
        public CalGamut NativeGamut { get; set; }
        public IXYZ MinReading { get; set; }
        public IXYZ PeakReading { get; set; }
        public IXYZ RedReading { get; set; }
        public IXYZ GreenReading { get; set; }
        public IXYZ BlueReading { get; set; }
        public IXYZ CyanReading { get; set; }
        public IXYZ MagentaReading { get; set; }
        public IXYZ YellowReading { get; set; }
        public bool Is8Bit { get; private set; }
        public bool IsVideoLevels { get; private set; }
        public UInt16 Peak_Bit { get; private set; }
        public List<CharacterizationPoint> CharacterizationPoints { get; private set; }

        public DisplayCharacterization(AutoCalLog log)
        {
            NativeGamut = log.NativeGamut;
            MinReading = log.MinReading;
            PeakReading = log.PeakReading;
            RedReading = log.RedReading;
            GreenReading = log.GreenReading;
            BlueReading = log.BlueReading;
            CyanReading = log.CyanReading;
            MagentaReading = log.MagentaReading;
            YellowReading = log.YellowReading;
            // An 8-bit display is recognised by a native LUT of exactly 256 entries, and Peak_Bit
            // takes the highest luminance ramp code.
            Is8Bit = log.VirtualLUT.NativeLUTPoints.Length == 256;
            IsVideoLevels = log.Options.IsVideoLevels;
            Peak_Bit = log.VirtualLUT.LuminanceRamps.Max();
            Options = log.Options;

            this.CharacterizationPoints = new List<CharacterizationPoint>();
            List<CharacterizationPoint> newPoints = new List<CharacterizationPoint>();

            // Each calibration loop adds one point, and these come before the profile entries in
            // the list.
            foreach (var point in log.CalibrationPoints)
            {
                foreach (var loop in point.Loops)
                {
                    var cp = new CharacterizationPoint(loop);
                    newPoints.Add(cp);
                }
            }

            // The divisor maps the full code range to 0..100: 255 / 2.55 = 100 and 1023 / 10.23 =
            // 100, so 8-bit code 128 becomes about 50.2. It follows log.Options.Is8Bit, not the
            // LUT-length test above.
            var divisorScalar = log.Options.Is8Bit ? 2.55 : 10.23;

            foreach (var kvp in log.ProfileData)
            {
                UInt16 red, green, blue;
                // Each profile key packs the R, G and B codes into a single index, which is
                // decoded here.
                Colorspace.DecodeIndexRGB(kvp.Index, out red, out green, out blue);

                CharacterizationPoint cp = new CharacterizationPoint(red / divisorScalar,
                                                                        green / divisorScalar,
                                                                        blue / divisorScalar,
                                                                        kvp.X, kvp.Y, kvp.Z);

                newPoints.Add(cp);
            }

            this.CharacterizationPoints = newPoints;
        }

        public DisplayCharacterization(IEnumerable<XML_DataSet_XYZData> data, bool is8Bit, bool isVideoLevels)
        {
            Is8Bit = is8Bit;
            IsVideoLevels = isVideoLevels;
            UInt16 red, green, blue;
            double divisorScalar = Is8Bit ? 2.55 : 10.23;
            UInt16 blackLevel = 0;
            Peak_Bit = (UInt16)(is8Bit ? 255 : 1023);
            UInt16 peakRGBLevel;
            // Video levels put nominal white at 235 (8-bit) or 940 (10-bit) and black at 16 or 64;
            // full range uses 0 and the top code.
            if (isVideoLevels)
            {
                peakRGBLevel = (UInt16)(is8Bit ? 235 : 940);
            }
            else
            {
                peakRGBLevel = Peak_Bit;
            }
            UInt16 brightestRamp = 65535;

            if (isVideoLevels)
            {
                // Under video levels the white code is taken from the data: the highest gray patch
                // (equal R, G and B) becomes Peak_Bit, for example 254 if grays were measured up
                // to code 254.
                Peak_Bit = 0; //brightest white reading.
                blackLevel = (UInt16)(is8Bit ? 16 : 64);
                foreach (var xyz in data)
                {
                    if (xyz.IsColorspaceIndex)
                    {
                        Colorspace.DecodeIndexRGB(xyz.Index, out red, out green, out blue);
                        // ignore negative values if present
                        if (red > 0x7FFF)
                            red = 0;
                        if (green > 0x7FFF)
                            green = 0;
                        if (blue > 0x7FFF)
                            blue = 0;
                        // Components above 0x7FFF encode negative values and are zeroed first, so
                        // only neutral patches with real codes can raise the peak.
                        if (red == green && green == blue)
                        {
                            Peak_Bit = Math.Max(Peak_Bit, red);
                            brightestRamp = Math.Min(brightestRamp, red);
                        }
                    }
                }
            }

            // Despite its name, this holds every colorspace-index patch, keyed by index; when an
            // index repeats, the first reading is kept.
            Dictionary<UInt64, CharacterizationPoint> theGrays = new Dictionary<UInt64, CharacterizationPoint>();
            foreach (var xyz in data)
            {
                if (xyz.IsColorspaceIndex)
                {
                    XYZ theXYZ = new XYZ(xyz.X, xyz.Y, xyz.Z);
                    Colorspace.DecodeIndexRGB(xyz.Index, out red, out green, out blue);

                    // Casting through short turns codes above 0x7FFF into negative numbers, so
                    // negative-encoded patches keep their sign as negative percentages.
                    CharacterizationPoint cp = new CharacterizationPoint(
                        ((short)red) / divisorScalar,
                        ((short)green) / divisorScalar,
                        ((short)blue) / divisorScalar,
                        xyz.X,
                        xyz.Y,
                        xyz.Z);

                    if (!theGrays.ContainsKey(xyz.Index))
                        theGrays.Add(xyz.Index, cp);

                    // Each patch is also tested as a corner against blackLevel and the current
                    // Peak_Bit; a later patch with the same corner codes replaces the earlier
                    // reading.
                    TestSetCorner(red, green, blue, blackLevel, theXYZ);
                }
            }

            // evaluate to see if we have clipping near white.
            bool clipping = false;
            UInt16 newPeak = 0;
            // Clipping is only examined when video-level data contain grays above nominal white
            // and the nominal white gray was itself measured; otherwise it stays false. For
            // example, with Peak_Bit 254 and black 16 in 8-bit, estimatePeakLevel is 238 / 219,
            // about 1.087.
            if (isVideoLevels && Peak_Bit > peakRGBLevel)
            {
                UInt64 testIndex1 = Colorspace.EncodeRGB_Index(Peak_Bit, Peak_Bit, Peak_Bit);
                UInt64 testIndex2 = Colorspace.EncodeRGB_Index(peakRGBLevel, peakRGBLevel, peakRGBLevel);
                double Y2 = 0.0;
                if (theGrays.ContainsKey(testIndex2))
                {
                    Y2 = theGrays[testIndex2].Y;
                    newPeak = peakRGBLevel;
                    double estimatePeakLevel = (double)(Peak_Bit - blackLevel) / (double)(peakRGBLevel - blackLevel);
                    clipping = IsClipping(1.0, Y2, estimatePeakLevel, PeakReading.Y);
                }
            }
            if (clipping)
            {
                // On clipping, white is redefined as nominal peak. Patches with any percentage
                // above it (235 / 2.55, about 92.2, for 8-bit) are dropped, and the remaining
                // patches are tested as corners again so those at the new peak code replace
                // readings taken at the old one.
                Peak_Bit = newPeak;
                double scaleRGB = (double)newPeak/divisorScalar;
                Dictionary<UInt64, CharacterizationPoint> revisedtheGrays = new Dictionary<UInt64,CharacterizationPoint>();
                foreach (var kvp in theGrays)
                {
                    if (kvp.Value.R > scaleRGB || kvp.Value.G > scaleRGB || kvp.Value.B > scaleRGB)
                        continue;
                    revisedtheGrays.Add(kvp.Key, kvp.Value);
                    Colorspace.DecodeIndexRGB(kvp.Key, out red, out green, out blue);
                    XYZ theXYZ = new XYZ(kvp.Value.X, kvp.Value.Y, kvp.Value.Z);
                    TestSetCorner(red, green, blue, blackLevel, theXYZ);
                }
                theGrays = revisedtheGrays;
            }

            // The gamut is built from the white and primary readings and uses the white luminance
            // alongside each primary, so those patches are expected in the data.
            NativeGamut = new CalGamut("Native Gamut", true);
            NativeGamut.White.SetAll(PeakReading.X, PeakReading.Y, PeakReading.Z);
            NativeGamut.Red.SetAll(RedReading.X, RedReading.Y, RedReading.Z, PeakReading.Y);
            NativeGamut.Green.SetAll(GreenReading.X, GreenReading.Y, GreenReading.Z, PeakReading.Y);
            NativeGamut.Blue.SetAll(BlueReading.X, BlueReading.Y, BlueReading.Z, PeakReading.Y);
            NativeGamut.CalculateYn = true;
            NativeGamut.ProcessGamutUpdate();

            // A fresh options object named Characterization carries the video-level flag, this
            // gamut and a custom gamma formula.
            Options = new OptionsMaster("Characterization");
            Options.IsVideoLevels = isVideoLevels;
            Options.GamutCoordinates = NativeGamut;
            Options.GammaFormula = GammaFormulas.CustomGamma;

            CharacterizationPoints = theGrays.Values.ToList();
        }

        /// <summary>
        /// Classifies a code triple by which channels sit at blackLevel or Peak_Bit: all black
        /// gives MinReading, all at peak gives PeakReading, one channel at peak gives a primary and
        /// two give a secondary. Any other mix is ignored, and black is tested first.
        /// </summary>
        void TestSetCorner(UInt16 red, UInt16 green, UInt16 blue, UInt16 blackLevel, XYZ readData)
        {
            if (red == blackLevel && green == blackLevel && blue == blackLevel)
            {
                MinReading = readData;
            }
            else if (red == Peak_Bit && green == Peak_Bit && blue == Peak_Bit)
            {
                PeakReading = readData;
            }
            else if (red == Peak_Bit && green == blackLevel && blue == blackLevel)
            {
                RedReading = readData;
            }
            else if (red == blackLevel && green == Peak_Bit && blue == blackLevel)
            {
                GreenReading = readData;
            }
            else if (red == blackLevel && green == blackLevel && blue == Peak_Bit)
            {
                BlueReading = readData;
            }
            else if (red == blackLevel && green == Peak_Bit && blue == Peak_Bit)
            {
                CyanReading = readData;
            }
            else if (red == Peak_Bit && green == blackLevel && blue == Peak_Bit)
            {
                MagentaReading = readData;
            }
            else if (red == Peak_Bit && green == Peak_Bit && blue == blackLevel)
            {
                YellowReading = readData;
            }
        }

        /// <summary>
        /// Under a 2.2 power law, ratio is the relative luminance rise expected from the reference
        /// level to the peak level; in the example above 1.087^2.2 is about 1.20, so ratio is about
        /// 0.20. Below 0.05 the levels are too close to judge and no clipping is reported.
        /// Otherwise, clipping means the stored peak reading's Y lies within 2.5% of refY, so
        /// luminance barely rose despite the higher code.
        /// </summary>
        bool IsClipping(double refLevelPerc, double refY, double peakLevelPerc, double peakY)
        {
            double lowThreshold = 0.025;
            double expectedRatio = Math.Pow(refLevelPerc, 2.2);
            double ratio = Math.Abs(Math.Pow(peakLevelPerc,2.2) - expectedRatio) / expectedRatio;
            double pointVariance = Math.Abs(PeakReading.Y - refY) / PeakReading.Y;
            if (ratio < (lowThreshold*2.0))
                return false;
            return pointVariance < lowThreshold;
        }
    }

    public class CharacterizationPoint : IXYZ
    {
        public double R { get; private set; }
        public double G { get; private set; }
        public double B { get; private set; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        /// <summary>
        /// Equality looks only at the XYZ reading, so points with different drive values but
        /// identical readings compare equal.
        /// </summary>
        public bool Equals(IXYZ other)
        {
            return other.X == this.X && other.Y == this.Y && other.Z == this.Z;
        }

        public CharacterizationPoint(double red, double green, double blue, double X, double Y, double Z)
        {
            this.R = red;
            this.G = green;
            this.B = blue;
            this.X = X;
            this.Y = Y;
            this.Z = Z;
        }

        public CharacterizationPoint(AutoCalLog_Point_LoopData loopInfo)
        {
            // Channels 0, 1 and 2 supply the red, green and blue start display values, and the
            // loop's read values supply the XYZ.
            this.R = loopInfo.Channels[0].StartDisplayValue;
            this.G = loopInfo.Channels[1].StartDisplayValue;
            this.B = loopInfo.Channels[2].StartDisplayValue;
            this.X = loopInfo.Read_X;
            this.Y = loopInfo.Read_Y;
            this.Z = loopInfo.Read_Z;
        }
    }
}
