using CalAppPlatform;
using System;

namespace Cal.CalIO
{
    internal class Display_IO_Agent_ICCHelper
    {
        /// <summary>
        /// Always takes the white-ramp path; the gamut-ramp builder below is not reached from here.
        /// </summary>
        public static void DoGenerateICC(ICC_CommandBase iccCommand, CalContext theContext) => Display_IO_Agent_ICCHelper.DoGenerateICC_whiteRamp(iccCommand, theContext);

        /// <summary>
        /// Measures white, black and the three primaries, then reads the grey ramp and hands the
        /// display measured colorants, target colorants and a tone curve built from the ramp.
        /// </summary>
        private static void DoGenerateICC_whiteRamp(
          ICC_CommandBase iccCommand,
          CalContext theContext)
        {
            // Options are updated before any of them are read below, so the read type and gamma
            // see the caller's changes.
            if (iccCommand.OptionsUpdater != null)
                iccCommand.OptionsUpdater(theContext.Options);
            // The meter agent works on arrays so it can drive several contexts at once; this job
            // uses a single context, so each array holds one element.
            CalContext[] calContextArray = new CalContext[1]
            {
        theContext
            };
            CalMeter[] calMeterArray = new CalMeter[1]
            {
        theContext.Meter
            };
            GrayScaleDataSet[] myData = new GrayScaleDataSet[1]
            {
        theContext.Data.GrayScaleData
            };
            GamutDataSet[] myData1 = new GamutDataSet[1]
            {
        theContext.Data.GamutData
            };
            ReadTypeInfo readDesription = new ReadTypeInfo(ReadTypes.XYZ, theContext.Options.UI_Options.UseSoftwareCMF);
            CalPatternSource source = theContext.Source;
            IOptions options = theContext.Options;
            IUserInteraction userPrompt = theContext.UserPrompt;
            // ICC patterns are switched off for the duration of the measurements and restored at
            // the end, so the saved value must be taken before it is cleared.
            bool iccPatternsEnabled = source.ICC_PatternsEnabled;
            source.ICC_PatternsEnabled = false;
            // An early return on cancel skips the restore at the end, so the source keeps ICC
            // patterns off after a cancelled run.
            if (theContext.IOCancled)
                return;
            // The numbers passed to ReadOne are pattern positions in the gamut data set; the red,
            // green and blue readings are later taken by colour rather than by these numbers.
            Meter_IO_Agent.ReadOne(calContextArray, 7, calMeterArray, (CalDataSet[])myData1, source, readDesription, options, userPrompt, false);
            if (theContext.IOCancled)
                return;
            Meter_IO_Agent.ReadOne(calContextArray, 1, calMeterArray, (CalDataSet[])myData1, source, readDesription, options, userPrompt, false);
            if (theContext.IOCancled)
                return;
            Meter_IO_Agent.ReadOne(calContextArray, 2, calMeterArray, (CalDataSet[])myData1, source, readDesription, options, userPrompt, false);
            if (theContext.IOCancled)
                return;
            Meter_IO_Agent.ReadOne(calContextArray, 3, calMeterArray, (CalDataSet[])myData1, source, readDesription, options, userPrompt, false);
            if (theContext.IOCancled)
                return;
            // The grey ramp fills the grey-scale set, whose 100 percent and first patterns give
            // the white and black points below.
            Meter_IO_Agent.ReadGrayScaleSeries(calMeterArray, myData, source, options, userPrompt, calContextArray);
            // The cursor is moved before each GetCurrentSingleMeasure, so these Go calls must stay
            // paired with the reads that follow them.
            myData[0].GoTo100Percent();
            MeasureDataPoint currentSingleMeasure1 = myData[0].GetCurrentSingleMeasure();
            myData[0].GoToFirstPattern();
            MeasureDataPoint currentSingleMeasure2 = myData[0].GetCurrentSingleMeasure();
            myData1[0].GoToColor(GamutColor.Red);
            MeasureDataPoint currentSingleMeasure3 = myData1[0].GetCurrentSingleMeasure();
            myData1[0].GoToColor(GamutColor.Green);
            MeasureDataPoint currentSingleMeasure4 = myData1[0].GetCurrentSingleMeasure();
            myData1[0].GoToColor(GamutColor.Blue);
            MeasureDataPoint currentSingleMeasure5 = myData1[0].GetCurrentSingleMeasure();
            // This gamut is built from the measured chromaticities only to shape the tone curve;
            // it is not stored in the options.
            CalGamut calGamut = new CalGamut("temp", true, true, null, true);
            // The flag is held for the whole block of coordinate writes and cleared after the last
            // one.
            calGamut.GamutCopyInProgress = true;
            calGamut.Red.x = currentSingleMeasure3.x;
            calGamut.Red.y = currentSingleMeasure3.y;
            calGamut.Green.x = currentSingleMeasure4.x;
            calGamut.Green.y = currentSingleMeasure4.y;
            calGamut.Blue.x = currentSingleMeasure5.x;
            calGamut.Blue.y = currentSingleMeasure5.y;
            // The white point is marked Custom because its coordinates are the measured white, not
            // a named standard.
            calGamut.White.WhitePointType = WhitePointTargets.Custom;
            calGamut.White.x = currentSingleMeasure1.x;
            calGamut.White.y = currentSingleMeasure1.y;
            calGamut.GamutCopyInProgress = false;
            // Every field is assigned before use, which the compiler requires for this local
            // struct; the normalised Xn, Yn and Zn values are narrowed to float.
            ICC_Colorant_Data white;
            white.White_X = (float)currentSingleMeasure1.Xn;
            white.White_Y = (float)currentSingleMeasure1.Yn;
            white.White_Z = (float)currentSingleMeasure1.Zn;
            white.Black_X = (float)currentSingleMeasure2.Xn;
            white.Black_Y = (float)currentSingleMeasure2.Yn;
            white.Black_Z = (float)currentSingleMeasure2.Zn;
            white.Red_X = (float)currentSingleMeasure3.Xn;
            white.Red_Y = (float)currentSingleMeasure3.Yn;
            white.Red_Z = (float)currentSingleMeasure3.Zn;
            white.Green_X = (float)currentSingleMeasure4.Xn;
            white.Green_Y = (float)currentSingleMeasure4.Yn;
            white.Green_Z = (float)currentSingleMeasure4.Zn;
            white.Blue_X = (float)currentSingleMeasure5.Xn;
            white.Blue_Y = (float)currentSingleMeasure5.Yn;
            white.Blue_Z = (float)currentSingleMeasure5.Zn;
            // The target colorants come from the configured gamut, not from the measurements.
            ICC_Colorant_Data collarant = Display_IO_Agent_ICCHelper.GetTargetGamutAsICCColorant(theContext);
            AppLogger.LogMessage(LoggingCategory.None, string.Format("White Colorant: {0}, {1}, {2}", (object)currentSingleMeasure1.Xn.ToString("0.####"), (object)currentSingleMeasure1.Yn.ToString("0.####"), (object)currentSingleMeasure1.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Red Colorant: {0}, {1}, {2}", (object)currentSingleMeasure3.Xn.ToString("0.####"), (object)currentSingleMeasure3.Yn.ToString("0.####"), (object)currentSingleMeasure3.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Green Colorant: {0}, {1}, {2}", (object)currentSingleMeasure4.Xn.ToString("0.####"), (object)currentSingleMeasure4.Yn.ToString("0.####"), (object)currentSingleMeasure4.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Blue Colorant: {0}, {1}, {2}", (object)currentSingleMeasure5.Xn.ToString("0.####"), (object)currentSingleMeasure5.Yn.ToString("0.####"), (object)currentSingleMeasure5.Zn.ToString("0.####")));
            // Readings taken before a cancel that happened during the grey ramp are logged but not
            // sent to the display.
            if (!theContext.IOCancled)
            {
                ICC_TRC splineData = CreateICC_Command.GenerateSplineData(myData[0], calGamut);
                double gamma = theContext.Options.Gamma;
                GammaFormulas gammaFormula = theContext.Options.GammaFormula;
                // The peak luminance of the ramp is passed along so the curve can be scaled
                // against it.
                double yMax = myData[0].Y_Max;
                theContext.Display.SetICC(white, collarant, splineData, gamma, gammaFormula, yMax, iccCommand.ICC_Ver);
            }
            source.ICC_PatternsEnabled = iccPatternsEnabled;
        }

        /// <summary>
        /// Does the same job as the white-ramp path, but reads black, white and the primaries from
        /// the gamut luminance ramps instead of separate patch reads.
        /// </summary>
        private static void DoGenerateICC_gamuteRamp(
          CreateICC_Command iccCommand,
          CalContext theContext)
        {
            if (iccCommand.OptionsUpdater != null)
                iccCommand.OptionsUpdater(theContext.Options);
            GamutLuminanceRampsDataSet[] beforeData = new GamutLuminanceRampsDataSet[1]
            {
        theContext.Data.GamutLuminanceData
            };
            ReadTypeInfo readDesription = new ReadTypeInfo(ReadTypes.XYZ, theContext.Options.UI_Options.UseSoftwareCMF);
            CalContext[] calContextArray = new CalContext[1]
            {
        theContext
            };
            CalMeter[] calMeterArray = new CalMeter[1]
            {
        theContext.Meter
            };
            CalPatternSource source = theContext.Source;
            IOptions options = theContext.Options;
            IUserInteraction userPrompt = theContext.UserPrompt;
            // Chooses the gamut ramp levels whose pattern mask matches the grey-scale levels.
            // First throws if there is no match.
            options.SelectedGamutRampLevels = System.Linq.Enumerable.First<CalLevels>(options.AvailableGamutRampLevels, (Func<CalLevels, bool>)(point => point.PatternMask == options.SelectedGrayscaleLevels.PatternMask));
            bool iccPatternsEnabled = source.ICC_PatternsEnabled;
            source.ICC_PatternsEnabled = false;
            if (theContext.IOCancled)
                return;
            // The ramp set and cursor must be placed before each ReadOne, because the position to
            // read is taken from the cursor.
            GamutLuminanceRampsDataSet.SetRamps(GamutColor.Black, beforeData);
            GamutLuminanceRampsDataSet.GoToFirstPattern((CalDataSet[])beforeData);
            Meter_IO_Agent.ReadOne(calContextArray, beforeData[0].GetCursorPosition(), calMeterArray, (CalDataSet[])beforeData, source, readDesription, options, userPrompt, false);
            if (theContext.IOCancled)
                return;
            GamutLuminanceRampsDataSet.GoTo100Percent(beforeData);
            Meter_IO_Agent.ReadOne(calContextArray, beforeData[0].GetCursorPosition(), calMeterArray, (CalDataSet[])beforeData, source, readDesription, options, userPrompt, false);
            if (theContext.IOCancled)
                return;
            Meter_IO_Agent.ReadGamutLuminanceSeries(calMeterArray, beforeData, source, options, userPrompt, calContextArray, MeterCommandTypes.ReadPrimaries);
            // SetRamps switches which colour's ramp the cursor moves over, so each GoTo100Percent
            // reads the peak of that colour.
            beforeData[0].SetRamps(GamutColor.Black);
            beforeData[0].GoTo100Percent();
            MeasureDataPoint currentSingleMeasure1 = beforeData[0].GetCurrentSingleMeasure();
            beforeData[0].GoToFirstPattern();
            MeasureDataPoint currentSingleMeasure2 = beforeData[0].GetCurrentSingleMeasure();
            beforeData[0].SetRamps(GamutColor.Red);
            beforeData[0].GoTo100Percent();
            MeasureDataPoint currentSingleMeasure3 = beforeData[0].GetCurrentSingleMeasure();
            beforeData[0].SetRamps(GamutColor.Green);
            beforeData[0].GoTo100Percent();
            MeasureDataPoint currentSingleMeasure4 = beforeData[0].GetCurrentSingleMeasure();
            beforeData[0].SetRamps(GamutColor.Blue);
            beforeData[0].GoTo100Percent();
            MeasureDataPoint currentSingleMeasure5 = beforeData[0].GetCurrentSingleMeasure();
            ICC_Colorant_Data white;
            white.White_X = (float)currentSingleMeasure1.Xn;
            white.White_Y = (float)currentSingleMeasure1.Yn;
            white.White_Z = (float)currentSingleMeasure1.Zn;
            white.Black_X = (float)currentSingleMeasure2.Xn;
            white.Black_Y = (float)currentSingleMeasure2.Yn;
            white.Black_Z = (float)currentSingleMeasure2.Zn;
            white.Red_X = (float)currentSingleMeasure3.Xn;
            white.Red_Y = (float)currentSingleMeasure3.Yn;
            white.Red_Z = (float)currentSingleMeasure3.Zn;
            white.Green_X = (float)currentSingleMeasure4.Xn;
            white.Green_Y = (float)currentSingleMeasure4.Yn;
            white.Green_Z = (float)currentSingleMeasure4.Zn;
            white.Blue_X = (float)currentSingleMeasure5.Xn;
            white.Blue_Y = (float)currentSingleMeasure5.Yn;
            white.Blue_Z = (float)currentSingleMeasure5.Zn;
            ICC_Colorant_Data collarant = Display_IO_Agent_ICCHelper.GetTargetGamutAsICCColorant(theContext);
            AppLogger.LogMessage(LoggingCategory.None, string.Format("White Colorant: {0}, {1}, {2}", (object)currentSingleMeasure1.Xn.ToString("0.####"), (object)currentSingleMeasure1.Yn.ToString("0.####"), (object)currentSingleMeasure1.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Red Colorant: {0}, {1}, {2}", (object)currentSingleMeasure3.Xn.ToString("0.####"), (object)currentSingleMeasure3.Yn.ToString("0.####"), (object)currentSingleMeasure3.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Green Colorant: {0}, {1}, {2}", (object)currentSingleMeasure4.Xn.ToString("0.####"), (object)currentSingleMeasure4.Yn.ToString("0.####"), (object)currentSingleMeasure4.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Blue Colorant: {0}, {1}, {2}", (object)currentSingleMeasure5.Xn.ToString("0.####"), (object)currentSingleMeasure5.Yn.ToString("0.####"), (object)currentSingleMeasure5.Zn.ToString("0.####")));
            if (!theContext.IOCancled)
            {
                ICC_TRC splineData = CreateICC_Command.GenerateSplineData(beforeData[0]);
                double gamma = theContext.Options.Gamma;
                GammaFormulas gammaFormula = theContext.Options.GammaFormula;
                double yMax = beforeData[0].Y_Max;
                theContext.Display.SetICC(white, collarant, splineData, gamma, gammaFormula, yMax, iccCommand.ICC_Ver);
            }
            source.ICC_PatternsEnabled = iccPatternsEnabled;
        }

        /// <summary>
        /// Black stays zero because the target gamut has no black point; every other field is
        /// overwritten from the configured gamut.
        /// </summary>
        private static ICC_Colorant_Data GetTargetGamutAsICCColorant(
          CalContext theContext)
        {
            ICC_Colorant_Data collarant;
            collarant.White_X = 0.0f;
            collarant.White_Y = 0.0f;
            collarant.White_Z = 0.0f;
            collarant.Black_X = 0.0f;
            collarant.Black_Y = 0.0f;
            collarant.Black_Z = 0.0f;
            collarant.Red_X = 0.0f;
            collarant.Red_Y = 0.0f;
            collarant.Red_Z = 0.0f;
            collarant.Green_X = 0.0f;
            collarant.Green_Y = 0.0f;
            collarant.Green_Z = 0.0f;
            collarant.Blue_X = 0.0f;
            collarant.Blue_Y = 0.0f;
            collarant.Blue_Z = 0.0f;
            CalGamut gamutCoordinates = theContext.Options.GamutCoordinates;
            collarant.White_X = (float)gamutCoordinates.White.Xn;
            collarant.White_Y = (float)gamutCoordinates.White.Yn;
            collarant.White_Z = (float)gamutCoordinates.White.Zn;
            collarant.Red_X = (float)gamutCoordinates.Red.Xn;
            collarant.Red_Y = (float)gamutCoordinates.Red.Yn;
            collarant.Red_Z = (float)gamutCoordinates.Red.Zn;
            collarant.Green_X = (float)gamutCoordinates.Green.Xn;
            collarant.Green_Y = (float)gamutCoordinates.Green.Yn;
            collarant.Green_Z = (float)gamutCoordinates.Green.Zn;
            collarant.Blue_X = (float)gamutCoordinates.Blue.Xn;
            collarant.Blue_Y = (float)gamutCoordinates.Blue.Yn;
            collarant.Blue_Z = (float)gamutCoordinates.Blue.Zn;
            return collarant;
        }
    }
}
