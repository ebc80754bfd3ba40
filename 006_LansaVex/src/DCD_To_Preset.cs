/*
 * Turns factory measurements of a display into the stored data for each calibration preset. For
 * every target set it picks a backlight level that reaches the preset's target luminance, rescales
 * the measurements to that level, builds a characterization and a virtual cube LUT, and derives
 * gray ramps. It then builds either a correction matrix or native primaries, and finally an ICC
 * profile, writing each result back onto the set. The backlight choice finds, for every measured
 * level, the luminance at which the target white chromaticity meets the gamut surface, then
 * interpolates between the two levels that bracket the target. RampsToProfile rebuilds a full RGB
 * grid of XYZ values from the neutral-ramp measurements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


using ClientPlatform;
using CalAppPlatform;
using XmlDB;
using Cal.CalIO;
using MathNet.Numerics.Interpolation;

namespace LansaVex
{
    public static class DCD_To_Preset
    {
        /// <summary>
        /// Mutates each set in targets in place. peakCalibrated ends as the largest TargetNits
        /// after any adjustment in the loop, or 0 when targets is empty.
        /// </summary>
        public static void SetPresetColorimetery(IMonitor monitor,FactoryCalData data, List<XML_CalibrationSet> targets, out double peakCalibrated)
        {
            peakCalibrated = 0;

			// Read once before the loop; it only matters for profile 4 on data that is not
			// TelsalorVersion1.
			bool SI2 = SMBIOS.FeatureByteContains("kw");

            foreach (XML_CalibrationSet calSet in targets)
            {
                // Profiles 1 and 2 get double.MaxValue so CalculateBacklight takes its above-range
                // branch and returns the highest usable backlight. The check below then replaces
                // TargetNits with that level's rounded luminance.
                if (data.DC_DataStructVersion == DataStructureVersions.TelsalorVersion1)
                {
                    if (calSet.ProfileID == 2 || calSet.ProfileID == 1)
                        calSet.TargetNits = double.MaxValue;

                    if (calSet.ProfileID == 4)
                        calSet.Gamma = 2.69;
                }

                calSet.CalibrationDate = data.CalibrationDate;
                calSet.BacklightCalibrationTime = 0;

                WhiteTarget target = calSet.White;

                //Get the backlight
                GamutTop measureTop, upperMeasured, referenceTop;
                // measureTop receives the lower bracketing level and upperMeasured the upper one;
                // when the target is out of range both are the same level.
                int backlight = CalculateBacklight(data, target, calSet.TargetNits, out measureTop, out upperMeasured, out referenceTop);

                // if BL is too low then adjust target
                if (backlight == upperMeasured.Backlight)
                {
                    // Taken whenever the target was clamped to one level, or interpolation rounded
                    // onto the upper level's backlight. The luminance snaps down to a multiple of
                    // 5: a RefrenceY of 437.8 gives floor(87.56) × 5 = 435. A target below the
                    // lowest level is raised to that level's value this way.
                    calSet.TargetNits = Math.Floor( upperMeasured.RefrenceY/5) * 5;
                }

                //Adjust recorded peak
                if (calSet.TargetNits > peakCalibrated)
                    peakCalibrated = calSet.TargetNits;

                //Set the backlight
                calSet.DDC_Controls.Add(monitor.MonitorDDC.BacklightKey, backlight);

                //Build the presets data from the device data
                OptionsMaster masterOpt = new OptionsMaster("interp");
                // The options object is shared by the characterization, the targeting info, the
                // LUT build and the ICC gamma below.
                calSet.SetOptions(masterOpt);

                //Update for backlight level and re-calculate reference refreshes
                DisplayCharacterization charData = new DisplayCharacterization(RampsToProfile(AdjustForBL(data, measureTop, upperMeasured, referenceTop,backlight), masterOpt), true, false);
                TargetingInfo targInfo = new TargetingInfo(charData, true, false, masterOpt);


                //Make LUT
                CubeLUT_Control_Virtual LUT = new CubeLUT_Control_Virtual(GetDefault());
                // The LUT and its range setup both use a 256-entry mask that marks only indices 0
                // and 255.
                RetargetLutManager.SetAutoCubeRangeForProfile(LUT, targInfo, GetDefault().GetActiveBitIndexesAsShorts());
                for (int i = 0; i < 256; i++)
                {
                    ulong colorIndex = Colorspace.EncodeRGB_Index(Convert.ToUInt16(i), Convert.ToUInt16(i), Convert.ToUInt16(i));
                    CubeLUT_Point RGB = LUT.GetBy8BitIndex(colorIndex);
                }
                ulong colorIndexR = Colorspace.EncodeRGB_Index(255, 0, 0);
                CubeLUT_Point RGB_R = LUT.GetBy8BitIndex(colorIndexR);
                ulong colorIndexG = Colorspace.EncodeRGB_Index(0, 255, 0);
                CubeLUT_Point RGB_G = LUT.GetBy8BitIndex(colorIndexG);
                ulong colorIndexB = Colorspace.EncodeRGB_Index(0, 0, 255);
                CubeLUT_Point RGB_B = LUT.GetBy8BitIndex(colorIndexB);

                XnYnZn_xy Red;
                XnYnZn_xy Green;
                XnYnZn_xy Blue;
                XnYnZn_xy White;
                XnYnZn_xy Black;
                // Fills the LUT and returns the primaries, white and black XYZ used later for the
                // ICC profile. The native-gamut branch below replaces the three primaries.
                RetargetLutManager.BuildVirtualLut(charData, LUT, masterOpt, TargetingMode.FullGamut, "", out Red, out Green, out Blue, out White, out Black);

                RAMP ramps = RAMP.GetDefaultRamp();
                List<double> RampVals = new List<double>();

                // Samples the LUT's gray diagonal and converts each channel from percent to a
                // 16-bit ramp value, so 50% becomes 32767. RampVals collects 0–255 as the second
                // axis for the splines built later.
                for (int i = 0; i < 256; i++)
                {
                    ulong colorIndex = Colorspace.EncodeRGB_Index(Convert.ToUInt16(i), Convert.ToUInt16(i), Convert.ToUInt16(i));
                    CubeLUT_Point RGB = LUT.GetBy8BitIndex(colorIndex);
                    ramps.Red[i] = GetRampVal(RGB.Red);
                    ramps.Green[i] = GetRampVal(RGB.Green);
                    ramps.Blue[i] = GetRampVal(RGB.Blue);

                    RampVals.Add(i);
                }

                
                // Non-Telsalor data only legalizes the ramps, with a flag depending on whether the
                // gamma formula is a power function. Telsalor data instead gets extra ramp
                // segments chosen by profile.
                if (data.DC_DataStructVersion != DataStructureVersions.TelsalorVersion1)
                {
                    if(masterOpt.GammaFormula == GammaFormulas.PowerFunction)
                        ramps.LegalizeRamps(true);
                    else
                        ramps.LegalizeRamps(false);


					// Only on hardware where the feature check above succeeded, and only for
					// profile 4.
					if( SI2 && calSet.ProfileID == 4 )
					{
						double pwrA = 1.3;  // power on actual calculated white point
						ramps.AddRampSegmentsPower(pwrA, (int)VersionDataPoints.SI2_Levels[4], false);
					}
                }
                else
                {
                    // Profile IDs other than 1–6 get no extra segments.
                    switch (calSet.ProfileID)
                    {
                        case 1:
                        {
                            double power = .5;
                            ramps.AddRampSegmentsPower(power, (int)VersionDataPoints.TELSALOR_Levels[3], false);
                            break;
                        }
                        case 2:
                        {
                            double power = .6;
                            ramps.AddRampSegmentsPower(power, (int)VersionDataPoints.TELSALOR_Levels[3], false);
                            break;
                        }
                        case 3:
                        {
                            double power = .5;
                            ramps.AddRampSegmentsPower(power, (int)VersionDataPoints.TELSALOR_Levels[3], false);
                            break;
                        }
                        case 4:
                        {
                            ramps.AddRampSegmentsLinear((int)VersionDataPoints.TELSALOR_Levels[0], (int)VersionDataPoints.TELSALOR_Levels[4], false);
                            break;
                        }
                        case 5:
                        {

                            double power = .6;
                            ramps.AddRampSegmentsPower(power, (int)VersionDataPoints.TELSALOR_Levels[3], false);
                            break;
                        }
                        case 6:
                        {
                            ramps.AddRampSegmentsLinear((int)VersionDataPoints.TELSALOR_Levels[0], (int)VersionDataPoints.TELSALOR_Levels[1], true);
                            break;
                        }
                    }
                }


                // The same ramps object feeds the splines below, so all ramp edits must be done
                // before this point.
                calSet.PostRamp = ramps;

                // Builds the splines with the ramp values as the first list and the 0–255 indices
                // as the second. GetMatrixRow queries them with ramp-scale values and divides by
                // 255, so they act as the inverse of the post ramp.
                if (!calSet.UseNativeGamut)
                {
                    IInterpolation redSpline = Splines.GetMostAdvancedSpline(ramps.Red.Select(val => (double)val).ToList(), RampVals, false);
                    IInterpolation greenSpline = Splines.GetMostAdvancedSpline(ramps.Green.Select(val => (double)val).ToList(), RampVals, false);
                    IInterpolation blueSpline = Splines.GetMostAdvancedSpline(ramps.Blue.Select(val => (double)val).ToList(), RampVals, false);

                    CubeLUT_Point Red1 = LUT.GetBy8BitIndex(Colorspace.EncodeRGB_Index(255, 0, 0));
                    CubeLUT_Point Green1 = LUT.GetBy8BitIndex(Colorspace.EncodeRGB_Index(0, 255, 0));
                    CubeLUT_Point Blue1 = LUT.GetBy8BitIndex(Colorspace.EncodeRGB_Index(0, 0, 255));

                    // Each channel's smallest ramp value, in percent, becomes the mirror point
                    // that GetMatrixRow uses for LUT values below it.
                    double redMin = RampValToPercent(ramps.Red.Min());
                    double greenMin = RampValToPercent(ramps.Green.Min());
                    double blueMin = RampValToPercent(ramps.Blue.Min());
                    // Each row linearizes one LUT primary's three channel values; rows are in red,
                    // green, blue order and fill the matrix row by row.
                    Tuple<double, double, double> row1 = GetMatrixRow(Red1.Red, Red1.Green, Red1.Blue, redMin, greenMin, blueMin, redSpline, greenSpline, blueSpline);
                    Tuple<double, double, double> row2 = GetMatrixRow(Green1.Red, Green1.Green, Green1.Blue, redMin, greenMin, blueMin, redSpline, greenSpline, blueSpline);
                    Tuple<double, double, double> row3 = GetMatrixRow(Blue1.Red, Blue1.Green, Blue1.Blue, redMin, greenMin, blueMin, redSpline, greenSpline, blueSpline);

                    MatrixCMS matrix = new MatrixCMS();
                    matrix.Matrix[0, 0] = row1.Item1;
                    matrix.Matrix[0, 1] = row1.Item2;
                    matrix.Matrix[0, 2] = row1.Item3;

                    matrix.Matrix[1, 0] = row2.Item1;
                    matrix.Matrix[1, 1] = row2.Item2;
                    matrix.Matrix[1, 2] = row2.Item3;

                    matrix.Matrix[2, 0] = row3.Item1;
                    matrix.Matrix[2, 1] = row3.Item2;
                    matrix.Matrix[2, 2] = row3.Item3;

                    matrix.BalanceMatrixWhite();

                    calSet.Matrix = matrix;
                }
                else
                {
                    // Uses the measured primaries divided by the peak Y, so white would have Y =
                    // 1. White and black still come from BuildVirtualLut.
                    double maxY = charData.PeakReading.Y;

                    Red = new XnYnZn_xy(charData.RedReading.X / maxY, charData.RedReading.Y / maxY, charData.RedReading.Z / maxY);
                    Green = new XnYnZn_xy(charData.GreenReading.X / maxY, charData.GreenReading.Y / maxY, charData.GreenReading.Z / maxY);
                    Blue = new XnYnZn_xy(charData.BlueReading.X / maxY, charData.BlueReading.Y / maxY, charData.BlueReading.Z / maxY);
                }


                // This only sets the stored value; the earlier assignment at the top of the loop
                // was the one in effect when SetOptions ran.
                if (data.DC_DataStructVersion == DataStructureVersions.TelsalorVersion1 && calSet.ProfileID == 4)
                {
                    calSet.Gamma = 2.6;
                }


                string Native = "Native"; //These can be changed if we wanted to start supporting more emulation modes
                string DCIP3 = "DCI P3";
                string modeName;
                // Maps "Native" to "FullNative" and "DCI P3" to "DCI-P3 Emulation". Any other name
                // is used unchanged.
                if (calSet.Name.CompareTo(Native) == 0)
                {
                    modeName = "FullNative";
                }
                else if (calSet.Name.CompareTo(DCIP3) == 0)
                {
                    modeName = "DCI-P3 Emulation";
                }
                else
                {
                    modeName = calSet.Name;
                }



                // The profile description is a fixed prefix joined to the mode name.
                string desc = "Contoso Mobile Panel_" + modeName;

                // TargetNits serves as the peak luminance for the tone curves. The gamma comes
                // from the options object.
                ICC_Profile profile = GetICCData(White, Black, Red, Green, Blue, masterOpt.GammaController, calSet.TargetNits, monitor, desc);

                calSet.ICC_Data = profile.GetBytes();
            }
        }

        /// <summary>
        /// Copies the five colorants into the ICC colorant record as floats. It then fills three
        /// identical 1024-entry tone curves from the gamma's EOTF. Entry i uses input i / 1023, so
        /// entry 512 samples about 0.5005. The black start is maxY × black Yn: a maxY of 400 with a
        /// black Yn of 0.001 gives 0.4. Each result is scaled by 65535 and rounded into the curve.
        /// </summary>
        private static ICC_Profile GetICCData(XnYnZn_xy _100Perc, XnYnZn_xy _0Perc, XnYnZn_xy red,
            XnYnZn_xy green, XnYnZn_xy blue, IGammaFormula gamma, double maxY, IMonitor monitor,string desc)
        {
            ICC_Colorant_Data colorData = new ICC_Colorant_Data();

            colorData.White_X = (float)_100Perc.Xn;
            colorData.White_Y = (float)_100Perc.Yn;
            colorData.White_Z = (float)_100Perc.Zn;

            colorData.Black_X = (float)_0Perc.Xn;
            colorData.Black_Y = (float)_0Perc.Yn;
            colorData.Black_Z = (float)_0Perc.Zn;


            colorData.Red_X = (float)red.Xn;
            colorData.Red_Y = (float)red.Yn;
            colorData.Red_Z = (float)red.Zn;

            colorData.Green_X = (float)green.Xn;
            colorData.Green_Y = (float)green.Yn;
            colorData.Green_Z = (float)green.Zn;

            colorData.Blue_X = (float)blue.Xn;
            colorData.Blue_Y = (float)blue.Yn;
            colorData.Blue_Z = (float)blue.Zn;

            ICC_TRC curves = new ICC_TRC();
            curves.RedRamp = new ushort[1024];
            curves.GreenRamp = new ushort[1024];
            curves.BlueRamp = new ushort[1024];


            double prefStart = maxY * _0Perc.Yn;
            for (int i = 0; i < curves.RedRamp.Length; i++)
            {
                double converted = gamma.EOTF((double)i / (curves.RedRamp.Length - 1), prefStart, maxY);
                curves.RedRamp[i] = (ushort)(Math.Round(converted * ushort.MaxValue));
                curves.GreenRamp[i] = (ushort)(Math.Round(converted * ushort.MaxValue));
                curves.BlueRamp[i] = (ushort)(Math.Round(converted * ushort.MaxValue));
            }


            ICC_Matrix_Data matrixData = new ICC_Matrix_Data() { ICC_Colorants = colorData, ICC_Ramps = curves, Model = monitor.Name };

            return ICC_Creator.ICC_FromICC_Data(matrixData, desc);
        }
        /// <summary>
        /// Same construction as the overload above, except the profile is created without a
        /// description string.
        /// </summary>
        private static ICC_Profile GetICCData(XnYnZn_xy _100Perc, XnYnZn_xy _0Perc, XnYnZn_xy red,
            XnYnZn_xy green, XnYnZn_xy blue, IGammaFormula gamma, double maxY, IMonitor monitor)
        {
            ICC_Colorant_Data colorData = new ICC_Colorant_Data();

            colorData.White_X = (float)_100Perc.Xn;
            colorData.White_Y = (float)_100Perc.Yn;
            colorData.White_Z = (float)_100Perc.Zn;

            colorData.Black_X = (float)_0Perc.Xn;
            colorData.Black_Y = (float)_0Perc.Yn;
            colorData.Black_Z = (float)_0Perc.Zn;


            colorData.Red_X = (float)red.Xn;
            colorData.Red_Y = (float)red.Yn;
            colorData.Red_Z = (float)red.Zn;

            colorData.Green_X = (float)green.Xn;
            colorData.Green_Y = (float)green.Yn;
            colorData.Green_Z = (float)green.Zn;

            colorData.Blue_X = (float)blue.Xn;
            colorData.Blue_Y = (float)blue.Yn;
            colorData.Blue_Z = (float)blue.Zn;

            ICC_TRC curves = new ICC_TRC();
            curves.RedRamp = new ushort[1024];
            curves.GreenRamp = new ushort[1024];
            curves.BlueRamp = new ushort[1024];


            double prefStart = maxY * _0Perc.Yn;
            for(int i = 0; i < curves.RedRamp.Length; i++)
            {
                double converted = gamma.EOTF((double)i / (curves.RedRamp.Length - 1), prefStart, maxY);
                curves.RedRamp[i] = (ushort)(Math.Round(converted * ushort.MaxValue));
                curves.GreenRamp[i] = (ushort)(Math.Round(converted * ushort.MaxValue));
                curves.BlueRamp[i] = (ushort)(Math.Round(converted * ushort.MaxValue));
            }


            ICC_Matrix_Data matrixData = new ICC_Matrix_Data() { ICC_Colorants = colorData, ICC_Ramps = curves, Model = monitor.Name };

            return ICC_Creator.ICC_FromICC_Data(matrixData);
        }

        #region Gamut Calculation
        /// <summary>
        /// Return a Tuple of (X, Y, Z) in a Linearized format
        /// </summary>
        private static Tuple<double, double, double> GetMatrixRow(double red, double green, double blue, 
            double redMin, double greenMin, double blueMin,
            IInterpolation redLookup, IInterpolation greenLookup, IInterpolation blueLookup)
        {
            // Values below a channel's ramp minimum are mirrored about it before the lookup, and
            // the result is mirrored back about the minimum's linear value. With redMin = 2 and
            // red = 1, red becomes 3. If linear(3) = 0.05 and linear(2) = 0.04, XVal = 0.04 − 0.01
            // = 0.03. This extends the curve below the ramp's range with an odd reflection.
            bool doRed = false;

            if (redMin > red)
            {
                doRed = true;
                red = redMin - red + redMin;
            }

            // The percent value is converted to ramp units, and the inverse spline turns that into
            // a 0–255 input level. The level is scaled to 0–1 and decoded with the sRGB curve.
            double XVal = Gamma_sRGB.LinearizeGamma(redLookup.Interpolate(GetRampValAsDouble(red)) / 255d);

            if (doRed)
            {
                double minX = Gamma_sRGB.LinearizeGamma(redLookup.Interpolate(GetRampValAsDouble(redMin)) / 255d);
                XVal = minX - (XVal - minX);
            }



            // Same mirroring as red, applied to the green channel.
            bool doGreen = false;

            if (greenMin > green)
            {
                doGreen = true;
                green = greenMin - green + greenMin;
            }

            double YVal = Gamma_sRGB.LinearizeGamma(greenLookup.Interpolate(GetRampValAsDouble(green)) / 255d);
            
            if (doGreen)
            {
                double minY = Gamma_sRGB.LinearizeGamma(greenLookup.Interpolate(GetRampValAsDouble(greenMin)) / 255d);
                YVal = minY - (YVal - minY);
            }

            // Same mirroring as red, applied to the blue channel.
            bool doBlue = false;

            if (blueMin > blue)
            {
                doBlue = true;
                blue = blueMin - blue + blueMin;
            }

            double ZVal = Gamma_sRGB.LinearizeGamma(blueLookup.Interpolate(GetRampValAsDouble(blue)) / 255d);

            if (doBlue)
            {
                double minZ = Gamma_sRGB.LinearizeGamma(blueLookup.Interpolate(GetRampValAsDouble(blueMin)) / 255d);
                ZVal = minZ - (ZVal - minZ);
            }

            return new Tuple<double, double, double>(XVal, YVal, ZVal);
        }

        /// <summary>
        /// Given a percentage of 100, return a ramp value
        /// </summary>
        private static ushort GetRampVal(double percent)
        {
            // The cast truncates: 50 gives 32767 (from 32767.5) and 100 gives 65535.
            return (ushort)(percent / 100d * ushort.MaxValue);
        }
        private static double GetRampValAsDouble(double percent)
        {
            // Same scaling as GetRampVal without truncation, so the splines see fractional ramp
            // positions.
            return (double)(percent / 100d * ushort.MaxValue);
        }

        private static double RampValToPercent(ushort rampVal)
        {
            // Inverse of GetRampVal: 65535 gives 100 and 32767 gives about 49.999.
            return ((double)rampVal / ushort.MaxValue * 100);
        }

        /// <summary>
        /// A 256-entry mask with only entries 0 and 255 set.
        /// </summary>
        private static System.Collections.BitArray GetDefault()
        {
            System.Collections.BitArray output = new System.Collections.BitArray(256, false);

            //Add Black
            output[0] = true;

            //Add White
            output[output.Length - 1] = true;
            return output;
        }
        #endregion

        #region Calculate Backlight
        /// <summary>
        /// The full-drive white and primary measurements at one backlight level. RefrenceY holds
        /// the luminance at which the target white fits that level's gamut.
        /// </summary>
        private struct GamutTop
        {
            public double RefrenceY;
            public byte Backlight;

            public Facotry_xyY_Measurement White;

            public Facotry_xyY_Measurement Red;

            public Facotry_xyY_Measurement Green;

            public Facotry_xyY_Measurement Blue;

            /// <summary>
            /// Formats as backlight then luminance to two decimals, for example "120 - 412.35".
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} - {1}", Backlight, RefrenceY.ToString("0.##"));
            }

            /// <summary>
            /// Secondary colours are not measured. They are made by summing two primaries' XYZ and
            /// drive indices, so Yellow gets indices (255, 255, 0).
            /// </summary>
            public Facotry_xyY_Measurement Cyan
            {
                get { return MergeMeasures(Blue, Green); }
            }
            public Facotry_xyY_Measurement Magenta
            {
                get { return MergeMeasures(Red, Blue); }
            }
            public Facotry_xyY_Measurement Yellow
            {
                get { return MergeMeasures(Red, Green); }
            }

            private static Facotry_xyY_Measurement MergeMeasures(Facotry_xyY_Measurement meas1, Facotry_xyY_Measurement meas2)
            {
                Facotry_xyY_Measurement output = new Facotry_xyY_Measurement()
                {
                    RedIndex = (ushort)(meas1.RedIndex + meas2.RedIndex),
                    GreenIndex = (ushort)(meas1.GreenIndex + meas2.GreenIndex),
                    BlueIndex = (ushort)(meas1.BlueIndex + meas2.BlueIndex)
                };
                output.SetXYZ(meas1.X + meas2.X, meas1.Y + meas2.Y, meas1.Z + meas2.Z);
                return output;
            }
        }

        /// <summary>
        /// Builds one GamutTop per entry in data.BacklightLevels, in that order, and drops levels
        /// whose reference Y cannot be found. Bracketing assumes the kept list rises in RefrenceY.
        /// Needs at least one kept level. First throws if any level lacks one of the four
        /// full-drive patches.
        /// </summary>
        private static int CalculateBacklight(FactoryCalData data, WhiteTarget white, double nits, 
            out GamutTop lowerMeasured, out GamutTop upperMeasured,out GamutTop referenceTop)
            
        {
            List<GamutTop> _100Percents = new List<GamutTop>();

            foreach (byte level in data.BacklightLevels)
            {
                GamutTop top = new GamutTop() { Backlight = level }; ;

                IEnumerable<Facotry_xyY_Measurement> forBL = data.Measurements.Where(measure => measure.BacklightLevel == level);

                top.White = forBL.First(measure => measure.RedIndex == 255 && measure.GreenIndex == 255 && measure.BlueIndex == 255);
                top.Red = forBL.First(measure => measure.RedIndex == 255 && measure.GreenIndex == 0 && measure.BlueIndex == 0);
                top.Green = forBL.First(measure => measure.RedIndex == 0 && measure.GreenIndex == 255 && measure.BlueIndex == 0);
                top.Blue = forBL.First(measure => measure.RedIndex == 0 && measure.GreenIndex == 0 && measure.BlueIndex == 255);

                double Y;
                // Uses the preset's target white chromaticity, with a scalar of 1 so the Y found
                // is not rescaled.
                if (TryCalculateReferenceY(new PointD(white.x, white.y), 1, top, out Y))
                {
                    top.RefrenceY = Y;
                    _100Percents.Add(top);
                }
            }

            int index = _100Percents.Count - 1;
            // The last kept level is the source that AdjustForBL rescales from.
            referenceTop = _100Percents[index];

            if (nits < _100Percents[0].RefrenceY)
            {
                lowerMeasured = _100Percents[0];
                upperMeasured = _100Percents[0];
                return _100Percents[0].Backlight;
            }

            if (nits > _100Percents[index].RefrenceY)
            {
                lowerMeasured = _100Percents[index];
                upperMeasured = _100Percents[index];
                return _100Percents[index].Backlight;
            }
            
            // Only a pair that strictly brackets the target is used. If none does, the exception
            // below is thrown.
            for (int i = 0; i < index; i++)
            {
                if (_100Percents[i].RefrenceY < nits && nits < _100Percents[i + 1].RefrenceY)
                {
                    lowerMeasured = _100Percents[i];
                    upperMeasured = _100Percents[i + 1];

                    double blDelta = (double)upperMeasured.Backlight - (double)lowerMeasured.Backlight;
                    double Ydelta = upperMeasured.RefrenceY - lowerMeasured.RefrenceY;
                    // Example: lower backlight 100 at 200 nits, upper 150 at 300 nits, target 250.
                    // The ratio is 0.5 and blDelta is 50, so the result is 125.
                    double ratio = (nits - lowerMeasured.RefrenceY) / Ydelta;

                    //Linear on just 2 values should be OK...
                    return (byte)Math.Round(blDelta * ratio + lowerMeasured.Backlight);
                }
            }
            throw new Exception("Target not found in range");
        }

        /// <summary>
        /// Builds two four-colour matrices, taking the white and primaries of each bracketing level
        /// to those of the reference level. It blends them by where blTarget sits between the
        /// brackets and applies the blend to every measurement taken at the reference backlight.
        /// </summary>
        private static List<XML_DataSet_XYZData> AdjustForBL(FactoryCalData data, GamutTop lowerMesasured, GamutTop upperMeasured,GamutTop referenceTop, int blTarget)
        {
            double[,] lowerMatrix = FourColorMatrix.CalculateMatrixDBL(lowerMesasured.White, lowerMesasured.Red, lowerMesasured.Green, lowerMesasured.Blue,
                referenceTop.White, referenceTop.Red, referenceTop.Green, referenceTop.Blue);

            double[,] upperMatrix = FourColorMatrix.CalculateMatrixDBL(upperMeasured.White, upperMeasured.Red, upperMeasured.Green, upperMeasured.Blue,
                referenceTop.White, referenceTop.Red, referenceTop.Green, referenceTop.Blue);

            int totalDiff = upperMeasured.Backlight - lowerMesasured.Backlight;
            double[,] target = new double[3, 3];

            // With brackets at 100 and 150 and a target of 125, the ratio is 0.5 and each entry is
            // the average of the two matrices. Equal brackets, as in the clamped case, skip
            // blending and use the upper matrix.
            if (totalDiff != 0)
            {
                int targetDiff = blTarget - lowerMesasured.Backlight;
                double ratio =  (double)targetDiff / totalDiff;

                for(int row = 0; row < 3; row++)
                {
                    for(int col = 0; col < 3; col++)
                    {
                        target[row, col] = upperMatrix[row, col] * ratio + lowerMatrix[row, col] * (1 - ratio);
                    }
                }
            }
            else
            {
                target = upperMatrix;
            }

            IEnumerable<Facotry_xyY_Measurement> forTopBL = data.Measurements.Where(measure => measure.BacklightLevel == referenceTop.Backlight);

            List<XML_DataSet_XYZData> output = new List<XML_DataSet_XYZData>();
            foreach(Facotry_xyY_Measurement point in forTopBL)
            {
                // Keeps each point's colorspace index, so the output lines up with the grid
                // lookups in RampsToProfile.
                XML_DataSet_XYZData adjusted = new XML_DataSet_XYZData() { IsColorspaceIndex = true, Index = point.ColorspaceIndex };
                XYZ newXYZ = FourColorMatrix.CorrectXYZ(target, point);

                adjusted.X = newXYZ.X;
                adjusted.Y = newXYZ.Y;
                adjusted.Z = newXYZ.Z;
                output.Add(adjusted);
            }
            return output;
        }
        #region Calculate Reference Y
        /// <summary>
        /// Splits the gamut into six triangles, each joining a primary, a neighbouring secondary
        /// and white. It returns true at the first triangle whose chromaticity triangle contains
        /// the target. On false, result holds the value from the last triangle tried, and the
        /// caller ignores it.
        /// </summary>
        private static bool TryCalculateReferenceY(PointD target_xy, double scalar, GamutTop Log, out double result)
        {
            result = double.MaxValue;

            Tuple<IXYZ, IXYZ, IXYZ> Y_G_W = new Tuple<IXYZ, IXYZ, IXYZ>(Log.Yellow, Log.Green, Log.White);
            Tuple<IXYZ, IXYZ, IXYZ> C_B_W = new Tuple<IXYZ, IXYZ, IXYZ>(Log.Cyan, Log.Blue, Log.White);
            Tuple<IXYZ, IXYZ, IXYZ> M_R_W = new Tuple<IXYZ, IXYZ, IXYZ>(Log.Magenta, Log.Red, Log.White);

            Tuple<IXYZ, IXYZ, IXYZ> B_YM_W = new Tuple<IXYZ, IXYZ, IXYZ>(Log.Blue, Log.Magenta, Log.White);
            Tuple<IXYZ, IXYZ, IXYZ> R_Y_W = new Tuple<IXYZ, IXYZ, IXYZ>(Log.Red, Log.Yellow, Log.White);
            Tuple<IXYZ, IXYZ, IXYZ> G_C_W = new Tuple<IXYZ, IXYZ, IXYZ>(Log.Green, Log.Cyan, Log.White);

            List<Tuple<IXYZ, IXYZ, IXYZ>> GamutSectors = new List<Tuple<IXYZ, IXYZ, IXYZ>>();
            GamutSectors.Add(Y_G_W);
            GamutSectors.Add(R_Y_W);
            GamutSectors.Add(M_R_W);
            GamutSectors.Add(B_YM_W);
            GamutSectors.Add(C_B_W);
            GamutSectors.Add(G_C_W);

            foreach (Tuple<IXYZ, IXYZ, IXYZ> sector in GamutSectors)
            {
                if(CalculateYOnPlaneVector(ref target_xy, scalar, ref result, sector))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the target chromaticity at Y = 1 into XYZ and casts a ray from the origin along
        /// it. It intersects the ray with the plane through the sector's three XYZ points. The
        /// intersection's Y, divided by scalar, is the luminance where that direction meets this
        /// face. Result is written before the containment test, so it changes even when false is
        /// returned.
        /// </summary>
        private static bool CalculateYOnPlaneVector(ref PointD target_xy, double scalar, ref double result, Tuple<IXYZ, IXYZ, IXYZ> sector)
        {
            double outX;
            double outZ;
            double outY = 1;
            Formulas.XZ(target_xy.X, target_xy.Y, outY, out outX, out outZ);

            PointD point1_double = XYZ_to_xy(sector.Item1);
            PointD point2_double = XYZ_to_xy(sector.Item2);
            PointD point3_double = XYZ_to_xy(sector.Item3);

            Vector3 vector2 = new Vector3(outX, outY, outZ);
            Plane plane3 = new Plane(new Vector3(sector.Item1), new Vector3(sector.Item2), new Vector3(sector.Item3));

            //Location in 3D space
            Point3D point3 = PlaneCalc.PlanePointIntersection(new Point3D(0, 0, 0), vector2, plane3);

            result = point3.Y;
            result = result / scalar;

            if (PointOnAPlane.PointInTriangle(target_xy, point1_double, point2_double, point3_double))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps only x and y of the chromaticity triple; z is dropped.
        /// </summary>
        private static PointD XYZ_to_xy(IXYZ pointData)
        {
            double X;
            double Y;
            double Z;

            Formulas.xyz(pointData.X, pointData.Y, pointData.Z, out X, out Y, out Z);

            return new PointD(X, Y);
        }
        #endregion
        #endregion

        /// <summary>
        /// Picks the neutral points (R = G = B) in source order and treats the first as black and
        /// the last as peak. For each level it subtracts black from that level's white and
        /// primaries. The result for every combination of levels is the red primary at the red
        /// level, plus green and blue at their levels, plus black. N levels give N³ points, for
        /// example 9 levels give 729.
        /// </summary>
        public static List<XML_DataSet_XYZData> RampsToProfile(List<XML_DataSet_XYZData> sourceData, IOptions options)
        {
            //Find ramps for each
            ushort[] rampVals = sourceData.Where(node => node.RedIndex == node.GreenIndex && node.GreenIndex == node.BlueIndex).Select(node => node.RedIndex).ToArray();


            MultiMatrixLevel[] gamutLevels = new  MultiMatrixLevel[rampVals.Length];
            ushort peakLevel = rampVals.Last();
            ushort minLevel = rampVals.First();
            ulong minIndex = Colorspace.EncodeRGB_Index(minLevel, minLevel, minLevel);
            // Channels that are off in the primary indices use the minimum level, so with a
            // minimum of 0, level 128's red is (128, 0, 0).
            ushort minCounter = rampVals[0];

            bool useMeasuredBlack = options.UseMeasuredBlack || options.AdjustBlackToTarget;

            List<XML_DataSet_XYZData> output = new List<XML_DataSet_XYZData>();

            XYZ blackAddition = sourceData.First(point => point.Index == Colorspace.EncodeRGB_Index(minLevel, minLevel, minLevel)).XYZ;
            XML_DataSet_XYZData peakMeasured = sourceData.First(point => point.Index == Colorspace.EncodeRGB_Index(peakLevel, peakLevel, peakLevel));

            //Calculate the Gamut for each neutral point
            gamutLevels[0] = new MultiMatrixLevel();
            // Index 0, the minimum level, is not built from measurements and keeps a
            // default-constructed level.
            for (int i = 1; i < rampVals.Length; i++)
            {
                ushort rampVal = rampVals[i];

                ulong whiteIndex = Colorspace.EncodeRGB_Index(rampVal, rampVal, rampVal);
                ulong redIndex = Colorspace.EncodeRGB_Index(rampVal, minCounter, minCounter);
                ulong greenIndex = Colorspace.EncodeRGB_Index(minCounter, rampVal, minCounter);
                ulong blueIndex = Colorspace.EncodeRGB_Index(minCounter, minCounter, rampVal);
                
                
                ulong yellowIndex = Colorspace.EncodeRGB_Index(rampVal, rampVal, minCounter);
                ulong magentaIndex = Colorspace.EncodeRGB_Index(rampVal, minCounter, rampVal);
                ulong cyanIndex = Colorspace.EncodeRGB_Index(minCounter, rampVal, rampVal);

                XYZ rampWhite = sourceData.First(point => point.Index == whiteIndex).XYZ - blackAddition;

                XYZ rampRed = sourceData.First(point => point.Index == redIndex).XYZ - blackAddition;
                XYZ rampGreen = sourceData.First(point => point.Index == greenIndex).XYZ- blackAddition;
                XYZ rampBlue = sourceData.First(point => point.Index == blueIndex).XYZ- blackAddition;

                //Generate CalGamut
                double x, y, z;
                // The white chromaticity comes from the black-subtracted white. The primaries are
                // set against that white's Y, with automatic Yn calculation turned off.
                Formulas.xyz(rampWhite.X, rampWhite.Y, rampWhite.Z, out x, out y, out z);

                CalGamut rampGamut = new CalGamut(rampVal.ToString());
                rampGamut.CalculateYn = false;
                rampGamut.Red.SetAll(rampRed.X, rampRed.Y, rampRed.Z, rampWhite.Y);
                rampGamut.Green.SetAll(rampGreen.X, rampGreen.Y, rampGreen.Z, rampWhite.Y);
                rampGamut.Blue.SetAll(rampBlue.X, rampBlue.Y, rampBlue.Z, rampWhite.Y);
                rampGamut.White.SetAll(x, y);
                rampGamut.ProcessGamutUpdate();

                gamutLevels[i] = new MultiMatrixLevel(rampGamut, rampWhite.Y);
            }

            List<XML_DataSet_XYZData> profilePoints = new List<XML_DataSet_XYZData>();
            for (int redIndex = 0; redIndex < rampVals.Length; redIndex++)
            {
                for (int greenIndex = 0 ; greenIndex < rampVals.Length; greenIndex++)
                {
                    for (int blueIndex = 0; blueIndex < rampVals.Length; blueIndex++)
                    {
                        ushort redVal = rampVals[redIndex];
                        ushort greenVal = rampVals[greenIndex];
                        ushort blueVal = rampVals[blueIndex];

                        // Each channel takes its primary from the level matching its own index, so
                        // the channels are summed independently.
                        XYZ red = gamutLevels[redIndex].Red;
                        XYZ green = gamutLevels[greenIndex].Green;
                        XYZ blue = gamutLevels[blueIndex].Blue;

                        ulong index = Colorspace.EncodeRGB_Index(redVal, greenVal, blueVal);
                        XYZ currentVal = red + green + blue + blackAddition;

                        XML_DataSet_XYZData point = new XML_DataSet_XYZData() { IsColorspaceIndex = true, Index = index, X = currentVal.X, Y = currentVal.Y, Z = currentVal.Z };
                        profilePoints.Add(point);
                    }
                }
            }

            return profilePoints;
        }
    }
}
