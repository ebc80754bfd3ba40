/*
 * Builds a display ICC profile from live meter readings. DoGenerateICC applies any option updates,
 * then measures reference white and the red, green and blue primaries into the context's gamut
 * data set, and a grayscale series into its grayscale data set. White and black come from the
 * grayscale data's 100 percent point and first pattern, and the primaries come from the gamut
 * data. These are packed as measured XYZ colorants and paired with target colorants taken from the
 * configured gamut coordinates. A tone curve built from the grayscale readings then goes, with the
 * gamma options, to the display's SetICC, and the context's cancellation flag is checked between
 * steps.
 */
using CalAppPlatform;
using System;

namespace Cal.CalIO
{
    internal class Display_IO_Agent_ICCHelper
    {
        /// <summary>
        /// The only public entry point, and it always takes the white-ramp path: primaries come
        /// from the gamut data set, and white and black come from the grayscale series.
        /// </summary>
        public static void DoGenerateICC(ICC_CommandBase iccCommand, CalContext theContext) => Display_IO_Agent_ICCHelper.DoGenerateICC_whiteRamp(iccCommand, theContext);

        private static void DoGenerateICC_whiteRamp(
          ICC_CommandBase iccCommand,
          CalContext theContext)
        {
            // Option updates are applied before anything reads the options, so the software-CMF
            // flag, the gamma and the gamma formula used below all reflect them.
            if (iccCommand.OptionsUpdater != null)
                iccCommand.OptionsUpdater(theContext.Options);
            // The Meter_IO_Agent calls take arrays of contexts, meters and data sets, so each is
            // wrapped as a one-element array holding this context's own instance. These are
            // reference types (the CalDataSet[] casts rely on array covariance), so readings are
            // stored in the context's own data sets and read back from them below.
            CalContext[] calContextArray = new CalContext[1]
            {
        theContext
            };
            CalMeter[] calMeterArray = new CalMeter[1]
            {
        theContext.Meter
            };
            GrayScaleDataSet[] grayScaleData = new GrayScaleDataSet[1]
            {
        theContext.Data.GrayScaleData
            };
            GamutDataSet[] gamutData = new GamutDataSet[1]
            {
        theContext.Data.GamutData
            };
            // Every read in this method asks for XYZ values.
            ReadTypeInfo readDesription = new ReadTypeInfo(ReadTypes.XYZ, theContext.Options.UI_Options.UseSoftwareCMF);
            CalPatternSource source = theContext.Source;
            IOptions options = theContext.Options;
            IUserInteraction userPrompt = theContext.UserPrompt;
            // The source's ICC pattern flag is saved and switched off for the measurements, and it
            // is put back at the end of the method.
            bool iccPatternsEnabled = source.ICC_PatternsEnabled;
            source.ICC_PatternsEnabled = false;
            // Cancellation is checked before each primary read, and a cancelled run returns
            // without sending a profile.
            if (theContext.IOCancled)
                return;
            // The gamut color's integer value serves as the pattern index, so reference white,
            // red, green and blue each land in their own slot of the gamut data set.
            Meter_IO_Agent.ReadOne(calContextArray, (int)GamutColor.ReferenceWhite, calMeterArray, (CalDataSet[])gamutData, source, readDesription, options, userPrompt, false);
            if (theContext.IOCancled)
                return;
            Meter_IO_Agent.ReadOne(calContextArray, (int)GamutColor.Red, calMeterArray, (CalDataSet[])gamutData, source, readDesription, options, userPrompt, false);
            if (theContext.IOCancled)
                return;
            Meter_IO_Agent.ReadOne(calContextArray, (int)GamutColor.Green, calMeterArray, (CalDataSet[])gamutData, source, readDesription, options, userPrompt, false);
            if (theContext.IOCancled)
                return;
            Meter_IO_Agent.ReadOne(calContextArray, (int)GamutColor.Blue, calMeterArray, (CalDataSet[])gamutData, source, readDesription, options, userPrompt, false);
            if (theContext.IOCancled)
                return;
            // The whole grayscale series is read into the context's grayscale data set, which
            // supplies the white, the black, Y_Max and the tone curve used below.
            Meter_IO_Agent.ReadGrayScaleSeries(calMeterArray, grayScaleData, source, options, userPrompt, calContextArray);
            // Measures are taken at the data set's cursor, so each Go call must come before its
            // GetCurrentSingleMeasure. Here the 100 percent point gives white and the first
            // grayscale pattern gives black.
            grayScaleData[0].GoTo100Percent();
            MeasureDataPoint whiteMeasure = grayScaleData[0].GetCurrentSingleMeasure();
            grayScaleData[0].GoToFirstPattern();
            MeasureDataPoint blackMeasure = grayScaleData[0].GetCurrentSingleMeasure();
            // The primaries are read back from the gamut readings taken above, again by moving the
            // cursor first.
            gamutData[0].GoToColor(GamutColor.Red);
            MeasureDataPoint redMeasure = gamutData[0].GetCurrentSingleMeasure();
            gamutData[0].GoToColor(GamutColor.Green);
            MeasureDataPoint greenMeasure = gamutData[0].GetCurrentSingleMeasure();
            gamutData[0].GoToColor(GamutColor.Blue);
            MeasureDataPoint blueMeasure = gamutData[0].GetCurrentSingleMeasure();
            // A temporary gamut holds the measured chromaticities, with a custom white point at
            // the measured white; it is used only to build the tone curve.
            CalGamut calGamut = new CalGamut("temp", true, true, null, true);
            calGamut.GamutCopyInProgress = true;
            calGamut.Red.x = redMeasure.x;
            calGamut.Red.y = redMeasure.y;
            calGamut.Green.x = greenMeasure.x;
            calGamut.Green.y = greenMeasure.y;
            calGamut.Blue.x = blueMeasure.x;
            calGamut.Blue.y = blueMeasure.y;
            calGamut.White.WhitePointType = WhitePointTargets.Custom;
            calGamut.White.x = whiteMeasure.x;
            calGamut.White.y = whiteMeasure.y;
            calGamut.GamutCopyInProgress = false;
            // The measured colorants are the normalized XYZ values of white, black and the three
            // primaries, narrowed to float. All fifteen fields are assigned, because C# requires a
            // struct local to be fully assigned before it is passed on.
            ICC_Colorant_Data measuredColorants;
            measuredColorants.White_X = (float)whiteMeasure.Xn;
            measuredColorants.White_Y = (float)whiteMeasure.Yn;
            measuredColorants.White_Z = (float)whiteMeasure.Zn;
            measuredColorants.Black_X = (float)blackMeasure.Xn;
            measuredColorants.Black_Y = (float)blackMeasure.Yn;
            measuredColorants.Black_Z = (float)blackMeasure.Zn;
            measuredColorants.Red_X = (float)redMeasure.Xn;
            measuredColorants.Red_Y = (float)redMeasure.Yn;
            measuredColorants.Red_Z = (float)redMeasure.Zn;
            measuredColorants.Green_X = (float)greenMeasure.Xn;
            measuredColorants.Green_Y = (float)greenMeasure.Yn;
            measuredColorants.Green_Z = (float)greenMeasure.Zn;
            measuredColorants.Blue_X = (float)blueMeasure.Xn;
            measuredColorants.Blue_Y = (float)blueMeasure.Yn;
            measuredColorants.Blue_Z = (float)blueMeasure.Zn;
            // The target colorants come from the configured gamut coordinates rather than from any
            // measurement.
            ICC_Colorant_Data targetColorants = Display_IO_Agent_ICCHelper.GetTargetGamutAsICCColorant(theContext);
            // Values are logged with up to four decimals, so 0.950456 becomes 0.9505 and 1.0
            // becomes 1.
            AppLogger.LogMessage(LoggingCategory.None, string.Format("White Colorant: {0}, {1}, {2}", (object)whiteMeasure.Xn.ToString("0.####"), (object)whiteMeasure.Yn.ToString("0.####"), (object)whiteMeasure.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Red Colorant: {0}, {1}, {2}", (object)redMeasure.Xn.ToString("0.####"), (object)redMeasure.Yn.ToString("0.####"), (object)redMeasure.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Green Colorant: {0}, {1}, {2}", (object)greenMeasure.Xn.ToString("0.####"), (object)greenMeasure.Yn.ToString("0.####"), (object)greenMeasure.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Blue Colorant: {0}, {1}, {2}", (object)blueMeasure.Xn.ToString("0.####"), (object)blueMeasure.Yn.ToString("0.####"), (object)blueMeasure.Zn.ToString("0.####")));
            // The profile is sent only if no cancellation arrived during the readings.
            if (!theContext.IOCancled)
            {
                // The tone response curve comes from the grayscale readings and the temporary
                // gamut. It is sent to the display together with the gamma settings, the grayscale
                // Y_Max and the command's ICC version.
                ICC_TRC splineData = CreateICC_Command.GenerateSplineData(grayScaleData[0], calGamut);
                double gamma = theContext.Options.Gamma;
                GammaFormulas gammaFormula = theContext.Options.GammaFormula;
                double yMax = grayScaleData[0].Y_Max;
                theContext.Display.SetICC(measuredColorants, targetColorants, splineData, gamma, gammaFormula, yMax, iccCommand.ICC_Ver);
            }
            source.ICC_PatternsEnabled = iccPatternsEnabled;
        }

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
            options.SelectedGamutRampLevels = System.Linq.Enumerable.First<CalLevels>(options.AvailableGamutRampLevels, (Func<CalLevels, bool>)(point => point.PatternMask == options.SelectedGrayscaleLevels.PatternMask));
            bool iccPatternsEnabled = source.ICC_PatternsEnabled;
            source.ICC_PatternsEnabled = false;
            if (theContext.IOCancled)
                return;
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
            beforeData[0].SetRamps(GamutColor.Black);
            beforeData[0].GoTo100Percent();
            MeasureDataPoint whiteMeasure = beforeData[0].GetCurrentSingleMeasure();
            beforeData[0].GoToFirstPattern();
            MeasureDataPoint blackMeasure = beforeData[0].GetCurrentSingleMeasure();
            beforeData[0].SetRamps(GamutColor.Red);
            beforeData[0].GoTo100Percent();
            MeasureDataPoint redMeasure = beforeData[0].GetCurrentSingleMeasure();
            beforeData[0].SetRamps(GamutColor.Green);
            beforeData[0].GoTo100Percent();
            MeasureDataPoint greenMeasure = beforeData[0].GetCurrentSingleMeasure();
            beforeData[0].SetRamps(GamutColor.Blue);
            beforeData[0].GoTo100Percent();
            MeasureDataPoint blueMeasure = beforeData[0].GetCurrentSingleMeasure();
            ICC_Colorant_Data measuredColorants;
            measuredColorants.White_X = (float)whiteMeasure.Xn;
            measuredColorants.White_Y = (float)whiteMeasure.Yn;
            measuredColorants.White_Z = (float)whiteMeasure.Zn;
            measuredColorants.Black_X = (float)blackMeasure.Xn;
            measuredColorants.Black_Y = (float)blackMeasure.Yn;
            measuredColorants.Black_Z = (float)blackMeasure.Zn;
            measuredColorants.Red_X = (float)redMeasure.Xn;
            measuredColorants.Red_Y = (float)redMeasure.Yn;
            measuredColorants.Red_Z = (float)redMeasure.Zn;
            measuredColorants.Green_X = (float)greenMeasure.Xn;
            measuredColorants.Green_Y = (float)greenMeasure.Yn;
            measuredColorants.Green_Z = (float)greenMeasure.Zn;
            measuredColorants.Blue_X = (float)blueMeasure.Xn;
            measuredColorants.Blue_Y = (float)blueMeasure.Yn;
            measuredColorants.Blue_Z = (float)blueMeasure.Zn;
            ICC_Colorant_Data targetColorants = Display_IO_Agent_ICCHelper.GetTargetGamutAsICCColorant(theContext);
            AppLogger.LogMessage(LoggingCategory.None, string.Format("White Colorant: {0}, {1}, {2}", (object)whiteMeasure.Xn.ToString("0.####"), (object)whiteMeasure.Yn.ToString("0.####"), (object)whiteMeasure.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Red Colorant: {0}, {1}, {2}", (object)redMeasure.Xn.ToString("0.####"), (object)redMeasure.Yn.ToString("0.####"), (object)redMeasure.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Green Colorant: {0}, {1}, {2}", (object)greenMeasure.Xn.ToString("0.####"), (object)greenMeasure.Yn.ToString("0.####"), (object)greenMeasure.Zn.ToString("0.####")));
            AppLogger.LogMessage(LoggingCategory.None, string.Format("Blue Colorant: {0}, {1}, {2}", (object)blueMeasure.Xn.ToString("0.####"), (object)blueMeasure.Yn.ToString("0.####"), (object)blueMeasure.Zn.ToString("0.####")));
            if (!theContext.IOCancled)
            {
                ICC_TRC splineData = CreateICC_Command.GenerateSplineData(beforeData[0]);
                double gamma = theContext.Options.Gamma;
                GammaFormulas gammaFormula = theContext.Options.GammaFormula;
                double yMax = beforeData[0].Y_Max;
                theContext.Display.SetICC(measuredColorants, targetColorants, splineData, gamma, gammaFormula, yMax, iccCommand.ICC_Ver);
            }
            source.ICC_PatternsEnabled = iccPatternsEnabled;
        }

        /// <summary>
        /// Turns the option gamut coordinates into ICC colorants. Every field is zeroed first so
        /// the struct local is fully assigned; the gamut supplies only white, red, green and blue,
        /// so the black entries stay 0.
        /// </summary>
        private static ICC_Colorant_Data GetTargetGamutAsICCColorant(
          CalContext theContext)
        {
            ICC_Colorant_Data targetColorants;
            targetColorants.White_X = 0.0f;
            targetColorants.White_Y = 0.0f;
            targetColorants.White_Z = 0.0f;
            targetColorants.Black_X = 0.0f;
            targetColorants.Black_Y = 0.0f;
            targetColorants.Black_Z = 0.0f;
            targetColorants.Red_X = 0.0f;
            targetColorants.Red_Y = 0.0f;
            targetColorants.Red_Z = 0.0f;
            targetColorants.Green_X = 0.0f;
            targetColorants.Green_Y = 0.0f;
            targetColorants.Green_Z = 0.0f;
            targetColorants.Blue_X = 0.0f;
            targetColorants.Blue_Y = 0.0f;
            targetColorants.Blue_Z = 0.0f;
            CalGamut gamutCoordinates = theContext.Options.GamutCoordinates;
            targetColorants.White_X = (float)gamutCoordinates.White.Xn;
            targetColorants.White_Y = (float)gamutCoordinates.White.Yn;
            targetColorants.White_Z = (float)gamutCoordinates.White.Zn;
            targetColorants.Red_X = (float)gamutCoordinates.Red.Xn;
            targetColorants.Red_Y = (float)gamutCoordinates.Red.Yn;
            targetColorants.Red_Z = (float)gamutCoordinates.Red.Zn;
            targetColorants.Green_X = (float)gamutCoordinates.Green.Xn;
            targetColorants.Green_Y = (float)gamutCoordinates.Green.Yn;
            targetColorants.Green_Z = (float)gamutCoordinates.Green.Zn;
            targetColorants.Blue_X = (float)gamutCoordinates.Blue.Xn;
            targetColorants.Blue_Y = (float)gamutCoordinates.Blue.Yn;
            targetColorants.Blue_Z = (float)gamutCoordinates.Blue.Zn;
            return targetColorants;
        }
    }
}
