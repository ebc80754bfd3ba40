using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Cal.CalIO
{
    internal static class Meter_IO_Agent
    {
        /// <summary>
        /// Retrieves the reading information
        /// </summary>
        public static MeterReadsInfo ReadsInfo { get { return _ReadsInfo; } }

        /// <summary>
        /// This method performs IO for the specified command that is used to perform the measurements
        /// </summary>
        public static void DoMeterIO(MeterCommand theCommand, CalContext[] theContexts, ref bool setToBlack)
        {
            // Each array is built in context order, so index i of every array refers to the same
            // context and meter.
            CalMeter[] meters = theContexts.Select(CalContext => CalContext.Meter).ToArray();
            GrayScaleDataSet[] grayScaleData = theContexts.Select(CalContext => CalContext.Data.GrayScaleData).ToArray() ;
            GamutDataSet[] gamutData = theContexts.Select(CalContext => CalContext.Data.GamutData).ToArray();
            GamutDataSet[] spectrumData = theContexts.Select(CalContext => CalContext.Data.SpectrumData).ToArray();
            GamutLuminanceRampsDataSet[] gamutLuminanceData = theContexts.Select(CalContext => CalContext.Data.GamutLuminanceData).ToArray();
            GamutSaturationRampsDataSet[] gamutSaturationData = theContexts.Select(CalContext => CalContext.Data.GamutSaturationData).ToArray();
            ColorCheckerDataSet[] colorCheckerData = theContexts.Select(CalContext => CalContext.Data.ColorCheckerData).ToArray();
            CubeDataSet[] cubeData = theContexts.Select(context => context.Data.CubeData).ToArray();
            CGTDataSet[] cgtData = theContexts.Select(context => context.Data.CGTData).ToArray();
            UniformityDataSet[] uniformityData = theContexts.Select(context => context.Data.UniformityData).ToArray();
            // Initialize All the necessary objects

            CalDataSet[] data = null;
            ReadTypeInfo readInfo = null;
            // Source, options and prompt come from the first context only; every context is
            // assumed to share one display and one set of options.
            CalPatternSource source = theContexts[0].Source;
            IOptions options = theContexts[0].Options;
            IUserInteraction userPrompt = theContexts[0].UserPrompt;

            // History runs take no readings, so the return comes before the run-type-changed
            // notification and before setToBlack is touched.
            if (theCommand.RunType == RunType.History)
            {
                // we do not need meter IO when using history
                return;
            }

            // notify that the run type has changed
            IOManager.Instance.OnRunTypeChanged(theCommand.RunType);

            // This is set before the switch, so black is requested even when the command below
            // returns early or does nothing.
            if (theCommand.ForceBlackAfterRead)
            {
                setToBlack = true;
            }


            switch (theCommand.ReadCommand)
            {
                // Ramp reads return here and skip the setToBlack that follows a series.
                case MeterCommandTypes.ReadRamp:
                    return;
                case MeterCommandTypes.ReadAll:
                case MeterCommandTypes.ReadPrimaries:
                case MeterCommandTypes.ReadSecondaries:
                case MeterCommandTypes.ReadWhiteAndPrimaries:
                case MeterCommandTypes.ReadWhiteAndSecondaries:
                case MeterCommandTypes.ReadQuadrant:
                    // A full-screen white is shown first only for automated sources that are not
                    // IR. The wait is for the pattern to be displayed, followed by a fixed 1.5 s
                    // settle before the series begins.
                    if((options.UI_Options.DisplayWhiteOnStart && source.IsAutomated && !source.IsIR))
                    {
                        int windowPercent = Utility.GetBitFromPercent(100d, theContexts[0].Options.Is8Bit, theContexts[0].Options.IsVideoLevels);
                        RGB_SourcePattern whitePattern = new RGB_SourcePattern()
                        {
                            RedLevel = windowPercent,
                            GreenLevel = windowPercent,
                            BlueLevel = windowPercent,
                            Is8Bit = theContexts[0].Options.Is8Bit,
                            CommandWindowSize = 100
                        };

                        using (AutoResetEvent WaitHandle = new AutoResetEvent(false))
                        {
                            int displayWhiteTimout = 1500;
                            source.ShowPattern(whitePattern, null, options, userPrompt, PatternShowTypes.DisplayNow, WaitHandle, "");
                            WaitHandle.WaitOne();
                            Thread.Sleep(displayWhiteTimout);
                        }
                    }

                    switch (theCommand.RunType)
                    {
                        case RunType.GrayScale:
                            ReadGrayScaleSeries(meters, grayScaleData, source, options, userPrompt, theContexts);
                            break;
                        case RunType.Gamut:
                            ReadGamutSeries(meters, gamutData, source, options, userPrompt, theContexts);
                            break;
                        case RunType.Spectrum:
                            ReadSpectrumSeries(meters, spectrumData, source, options, userPrompt, theContexts);
                            break;
                        case RunType.GamutLuminanceRamps:
                            ReadGamutLuminanceSeries(meters, gamutLuminanceData, source, options, userPrompt, theContexts, theCommand.ReadCommand);
                            break;
                        case RunType.GamutSaturationRamps:
                            ReadGamutSaturationSeries(meters, gamutSaturationData, source, options, userPrompt, theContexts, theCommand.ReadCommand);
                            break;
                        case RunType.Cube:
                            ReadCubeSeries(meters, cubeData, source, options, userPrompt, theContexts, theCommand.ReadCommand);
                            break;
                        case RunType.ColorChecker:
                            ReadColorCheckerSeries(meters, colorCheckerData, source, options, userPrompt, theContexts);
                            break;
                        case RunType.CGT:
                            ReadCGTSeries(meters, cgtData, source, options, userPrompt, theContexts, theCommand.ReadCommand);
                            break;
                        case RunType.Uniformity:
                                // Quadrant mode reads only the current row and column; otherwise
                                // the whole grid is read.
                                DoUniformtyReadAll(meters, uniformityData, source, options, userPrompt, theCommand.ReadCommand == MeterCommandTypes.ReadQuadrant, theContexts);
                            break;
                        default:
                            break;
                    }

                    // the black should be enabled after getting a series
                    setToBlack = true;
                    break;
                case MeterCommandTypes.ReadANSI:
                    // ReadANSI, ReadWarmup, ReadVolume and ReadDolby rely on the command being of
                    // the matching subclass; any other type gives null and a
                    // NullReferenceException.
                    MeterANSICommand ansiCommand = theCommand as MeterANSICommand;
                    DoAnsiReadAll(meters, uniformityData, source, options, userPrompt, ansiCommand.Segments, theContexts);
                    break;
                case MeterCommandTypes.ReadWarmup:
                    WarmUpMeasurements warmUp = theCommand as WarmUpMeasurements;
                    warmUp.DoIO(meters, grayScaleData, source, options, userPrompt, theContexts);
                    break;
                case MeterCommandTypes.ReadVolume:
                    ReadCubeColorVolumeCommand cubeColorVolume = theCommand as ReadCubeColorVolumeCommand;
                    cubeColorVolume.DoIO(meters, cubeData, source, options, userPrompt, theContexts);
                    break;
                case MeterCommandTypes.ReadDolby:
                    ReadWriteDolbyUpdate dolbyUpdate = theCommand as ReadWriteDolbyUpdate;
                    dolbyUpdate.DoIO(meters, cubeData, source, options, userPrompt, theContexts);
                    break;
                case MeterCommandTypes.ReadOne:
                    SetReadParameters(theCommand.RunType, theContexts, out data, out readInfo);
                    if (data != null)
                    {
                        int cursorPosition;
                        // A cursor position of -1 means "use the dataset's current position".
                        if (theCommand.CursorPosition == -1)
                        {
                            cursorPosition = data[0].GetCursorPosition();
                        }
                        else
                        {
                            cursorPosition = theCommand.CursorPosition;
                        }
                        // Always initialize the pattern unless we are doing a uniformity measurement
                        // if we are doing a uniformity measurement we always start on window one so we need to keep the alignmentpattern displayed.
                        if (!theCommand.SupressPatternUpdate)
                        {
                            ReadOne(theContexts, cursorPosition, meters, data, source, readInfo, options, userPrompt, false);
                        }
                        else
                        {
                            ReadOneControlPattern(theContexts, cursorPosition, meters, data, source, readInfo, options, userPrompt, true, false, false);
                        }

                        // Auto-advance moves the cursor after the read, so the next ReadOne
                        // measures the next pattern.
                        if (options.UI_Options.AutoAdvance)
                        {
                            CalDataSet.NextPattern(data);
                        }
                    }
                    break;
                case MeterCommandTypes.Initialize:
                    foreach (CalContext context in theContexts)
                    {
                        CalMeter meter = context.Meter;
                        // Only meters that support sync and are already calibrated take the sync
                        // path. All other meters get a full initialise under their own lock.
                        if (meter.IsSync && meter.IsCalibrated)
                        {
                            DoMeterCRTSync(context);
                        }
                        else
                        {
                            lock (meter.SyncRoot)
                            {
                                meter.Initialize(true, true);
                            }
                        }
                    }
                    break;
                case MeterCommandTypes.ReadAmbientOffsetFull:
                case MeterCommandTypes.ReadAmbientOffsetLumaOnly:
                    int bitPercentZero = Utility.GetBitFromPercent(0, theContexts[0].Options.Is8Bit, theContexts[0].Options.IsVideoLevels);
                    SetReadParameters(RunType.GrayScale, theContexts, out data, out readInfo);
                    if (data != null)
                    {
                        bool lumaOnly = theCommand.ReadCommand == MeterCommandTypes.ReadAmbientOffsetLumaOnly;
                                           
                        // The user first confirms a read of the screen alone. This reading is the
                        // "before" value, and SetAmbientOffset then subtracts it from the reading
                        // taken with ambient light. If the user cancels either prompt, no offset
                        // is stored.
                        if (userPrompt.GetUserResponse(Localizer.LOC("READ_ON_SCREEN")) == System.Windows.Forms.DialogResult.OK)
                        {
                            // The zero-percent level gives a black pattern, so the difference
                            // between the two reads comes from ambient light alone.
                            ReadOne(theContexts, bitPercentZero, meters, data, source, readInfo, options, userPrompt, false);

                            if (userPrompt.GetUserResponse(Localizer.LOC("READ_AMBIENT")) == System.Windows.Forms.DialogResult.OK)
                            {
                                SetAmbientOffset(theContexts, bitPercentZero, meters, data, source, readInfo, options, userPrompt, lumaOnly);
                            }
                        }
                    }
                    break;
                case MeterCommandTypes.ReadNativeWhitepoint:
                    int bitPercentMaxWhite = Utility.GetBitFromPercent(100, theContexts[0].Options.Is8Bit, theContexts[0].Options.IsVideoLevels);
                    SetReadParameters(RunType.GrayScale, theContexts, out data, out readInfo);
                    if (data != null)
                    {
                        ReadOne(theContexts, bitPercentMaxWhite, meters, data, source, readInfo, options, userPrompt, false);
                        // Only the first context's reading sets the custom white point, even when
                        // several meters are read.
                        MeasureDataPoint point = data[0].CurrentSingleMeasure;
                        options.GamutWhitePoint = WhitePoints.Custom;
                        options.GamutCoordinates.White.SetAll(point.x, point.y);
                    }
                    break;
                case MeterCommandTypes.ReadContinuous:
                    SetReadParameters(theCommand.RunType, theContexts, out data, out readInfo);
                    DoReadContinous(theCommand, theContexts, data, readInfo, source, options, userPrompt);
                    break;
                case MeterCommandTypes.ReadY:
                    // ReadY reads luminance only and uses the grayscale data whatever the
                    // command's run type is.
                    DoReadContinous(theCommand, theContexts, grayScaleData, new ReadTypeInfo(ReadTypes.Y, theContexts[0].Options.UI_Options.UseSoftwareCMF), source, options, userPrompt);
                    break;
                case MeterCommandTypes.ReadMultiple:
                    SetReadParameters(theCommand.RunType, theContexts, out data, out readInfo);
                    ReadMultipleControlPattern(theContexts, theCommand.CursorPositions, meters, data, source, readInfo, options, userPrompt, true, true, false);
                    break;
                case MeterCommandTypes.GrayScaleAnchorSearch:
                    // The data is cleared first so that the anchor search starts from no readings.
                    grayScaleData[0].ClearData();
                    GrayScaleAnchorSearch(meters, grayScaleData, source, options, userPrompt, theContexts);
                    break;
                case MeterCommandTypes.AnchorSearch: // Assumes anchor point is the middle pattern and does no measurements.
                    grayScaleData[0].FindMiddleAnchor();
                    break;
                case MeterCommandTypes.GrayScalePeakSearch:
                    ReadGrayScaleSeries(meters, grayScaleData, source, options, userPrompt, theContexts);
                    grayScaleData[0].FindPointAlignment();
                    break;
                case MeterCommandTypes.PeakSearch: // Assumes that the data already exist.
                    grayScaleData[0].FindPointAlignment();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Unknown run types fall back to grayscale data with an XYZ read and return false.
        /// Spectrum always uses the software CMF, whatever the option is set to.
        /// </summary>
        private static bool SetReadParameters(RunType runType, CalContext[] theContext, out CalDataSet[] readData, out ReadTypeInfo readInfo)
        {
            readData = null;
            readInfo = null;
            CalDataSet[] getData;
            switch (runType)
            {
                case RunType.Gamut:
                    getData = theContext.Select(CalContext => CalContext.Data.GamutData).ToArray() ;
                    readData = getData;
                    readInfo = new ReadTypeInfo(ReadTypes.XYZ, theContext[0].Options.UI_Options.UseSoftwareCMF);
                    return true;
                case RunType.GamutLuminanceRamps:
                    getData = theContext.Select(CalContext => CalContext.Data.GamutLuminanceData).ToArray();
                    readData = getData;
                    readInfo = new ReadTypeInfo(ReadTypes.XYZ, theContext[0].Options.UI_Options.UseSoftwareCMF);
                    return true;
                case RunType.GamutSaturationRamps:
                    getData = theContext.Select(CalContext => CalContext.Data.GamutSaturationData).ToArray();
                    readData = getData;
                    readInfo = new ReadTypeInfo(ReadTypes.XYZ, theContext[0].Options.UI_Options.UseSoftwareCMF);
                    return true;
                case RunType.Spectrum:
                    getData = theContext.Select(CalContext => CalContext.Data.SpectrumData).ToArray();
                    readData = getData;
                    readInfo = new ReadTypeInfo(ReadTypes.Spectrum, true);
                    return true;
                case RunType.ColorChecker:
                    getData = theContext.Select(CalContext => CalContext.Data.ColorCheckerData).ToArray();
                    readData = getData;
                    readInfo = new ReadTypeInfo(ReadTypes.XYZ, theContext[0].Options.UI_Options.UseSoftwareCMF);
                    return true;
                case RunType.GrayScale:
                    getData = theContext.Select(CalContext => CalContext.Data.GrayScaleData).ToArray();
                    readData = getData;
                    readInfo = new ReadTypeInfo(ReadTypes.XYZ, theContext[0].Options.UI_Options.UseSoftwareCMF);
                    return true;
                case RunType.Cube:
                    getData = theContext.Select(CalContext => CalContext.Data.CubeData).ToArray();
                    readData = getData;
                    readInfo = new ReadTypeInfo(ReadTypes.XYZ, theContext[0].Options.UI_Options.UseSoftwareCMF);
                    return true;
                case RunType.Uniformity:
                    getData = theContext.Select(CalContext => CalContext.Data.UniformityData).ToArray();
                    readData = getData;
                    readInfo = new ReadTypeInfo(ReadTypes.XYZ, theContext[0].Options.UI_Options.UseSoftwareCMF);
                    return true;
                case RunType.CGT:
                    getData = theContext.Select(CalContext => CalContext.Data.CGTData).ToArray();
                    readData = getData;
                    readInfo = new ReadTypeInfo(ReadTypes.XYZ, theContext[0].Options.UI_Options.UseSoftwareCMF);
                    return true;
                default:
                    getData = theContext.Select(CalContext => CalContext.Data.GrayScaleData).ToArray();
                    readData = getData;
                    readInfo = new ReadTypeInfo(ReadTypes.XYZ, theContext[0].Options.UI_Options.UseSoftwareCMF);
                    return false;
            }
        }

        private static void DoReadContinous(MeterCommand theCommand, CalContext[] theContexts, CalDataSet[] readData, ReadTypeInfo readInfo, CalPatternSource source, IOptions options, IUserInteraction userPrompt)
        {
            CalMeter[] meters = theContexts.Select(CalContext => CalContext.Meter).ToArray();
            int cursorPosition = theCommand.CursorPosition;
            bool inital = true;

            // int.MinValue never matches a real cursor, so the first loop pass always forces a
            // pattern update.
            int lastPosition = int.MinValue;

            while (!IOConductor.ContextIOCancled(theContexts))
            {
                // The data is locked for each pass only, so the UI can move the cursor between
                // reads and the next pass picks up the new position.
                CalDataSet.LockData(readData);                 
                try
                {
                    if (inital)
                    {
                      // The command's position is applied once, on the first pass only; after that
                      // the loop follows whatever cursor the user selects.
                      if(theCommand.CursorPosition != -1) 
                        {
                            CalDataSet.SetPosition(theCommand.CursorPosition, readData);
                        } 
                      inital = false;
                    }
                    cursorPosition = readData[0].GetCursorPosition();
                    // The pattern is sent again only when the cursor moves, unless pattern
                    // insertion is on. With insertion on, the pattern is reshown on every read.
                    bool forceUpdate = cursorPosition != lastPosition;
                    // if we are changing patterns e need to change the CM
                    if (options.UI_Options.EnablePatternInsertion || options.UI_Options.EnablePatternInsertion_PCount)
                    {
                        forceUpdate = true;
                    }
                    ReadOneControlPattern(theContexts, cursorPosition, meters, readData, source, readInfo, options, userPrompt, false, forceUpdate, false);
                    lastPosition = cursorPosition;
                 }              
                finally
                {
                    CalDataSet.UnlockData(readData);
                }
            }
            source.EnableFullScreen(false);
        }

        /// <summary>
        /// Reads all patterns on the Grayscale dataset
        /// </summary>
        public static void ReadGrayScaleSeries(CalMeter[] meters, GrayScaleDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts)
        {
            TriggerReading trigger;

            // Use the new sensing method
            // Perform 100% white measurement, then perform pattern search base on 
            // calibration options percent while turning the L spectrum for any flash
            bool bPatternSense = options.UI_Options.PatternAutoSense && source.IsAutomated == false && meters.Length == 1;
            bool bPatternSenseCMF = options.UI_Options.UseSoftwareCMF;
            if (bPatternSense)
            {
                // The two TriggerReading constructors select a sensing read or a plain XYZ read;
                // both start with a Y trigger of 0.
                trigger = new TriggerReading(0, bPatternSenseCMF);
            }
            else
            {
                trigger = new TriggerReading(0, ReadTypes.XYZ, bPatternSenseCMF);
            }

            bool bSeriesDone = false;
            int lastPattern = -1;

            CalDataSet.LockData(data);
            try
            {
                // Without sensing, the 100% white is read first to seed the trigger. Its position
                // is remembered so that the loop does not read it again.
                if (!bPatternSense)
                {
                    GrayScaleDataSet.GoTo100Percent(data);
                    lastPattern = data[0].PatternCursor;

                    // Get the White so we can set our pattern search trigger
                    if (!IOConductor.ContextIOCancled(theContexts))
                    {
                        ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, trigger, options, userPrompt, false, true, false);
                    }

                }
                GrayScaleDataSet.GoToFirstPattern(data);
            }
            finally
            {
                CalDataSet.UnlockData(data);
            }
            // This is repeated outside the lock. It has no effect when the cursor was not moved in
            // between, and otherwise resets a cursor moved by the UI.
            GrayScaleDataSet.GoToFirstPattern(data);

            // Each time this method is called the cursor positions change.  Therefore we go to the first pattern and check 
            // if the first patters has been measured.  If not we we lock and measure that pattern then move to the next pattern.
            while (!bSeriesDone)
            {
                if (IOConductor.ContextIOCancled(theContexts))
                {
                    // stop reading when the IO has been cancelled.
                    break;
                }

                CalDataSet.LockData(data);
                try
                {
                    // The white position read earlier is skipped. With sensing on, lastPattern
                    // stays at -1, so every pattern is read.
                    if (data[0].PatternCursor != lastPattern)
                    {
                        ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, trigger, options, userPrompt, false, true, false);
                    }

                    // Set the Y value for the next pattern 
                    if (meters[0].LastRead is XYZReadResult)
                    {
                        // Each reading's Y becomes the trigger for the next pattern; this only
                        // happens for XYZ results from the first meter.
                        trigger.YTrigger = ((XYZReadResult)meters[0].LastRead).Y;
                    }

                    // Move to the next pattern so we can check the Y value.
                    bSeriesDone = !CalDataSet.NextPattern(data);
                }
                finally
                {
                    CalDataSet.UnlockData(data);
                }
            }
            // the show is over time to go home...
            if (meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }
            source.EnableFullScreen(false);
        }

        public static void GrayScaleAnchorSearch(CalMeter[] meters, GrayScaleDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts)
        {
            TriggerReading trigger = new TriggerReading(0, ReadTypes.XYZ, options.UI_Options.UseSoftwareCMF);

            bool seriesDone = false;
            int lastPattern = -1;

            CalDataSet.LockData(data);
            try
            {
                GrayScaleDataSet.GoTo100Percent(data);
                // Get the White so we can set our pattern search trigger
                if (!IOConductor.ContextIOCancled(theContexts))
                {
                    ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, trigger, options, userPrompt, false, true, false);
                }

                GrayScaleDataSet.GoToFirstPattern(data);
            }
            finally
            {
                CalDataSet.UnlockData(data);
            }

            // Each time this method is called the cursor positions change.  Therefore we go to the first pattern and check 
            // if the first patters has been measured.  If not we we lock and measure that pattern then move to the next pattern.
            seriesDone = false;
            lastPattern = -1;

            CalDataSet.LockData(data);
            try
            {
                // A return of -1 means there are no patterns to search, and the loop is skipped.
                int pattern = data[0].GoToMiddlePattern();

                if (pattern == -1)
                {
                    seriesDone = true;
                }

                List<int> search = new List<int>() { pattern };

                while (!seriesDone)
                {
                    if (IOConductor.ContextIOCancled(theContexts))
                    {
                        // stop reading when the IO has been cancelled.
                        break;
                    }

                    // The data is already locked by the outer try; this nested lock must be
                    // re-entrant for the loop to run.
                    CalDataSet.LockData(data);
                    try
                    {
                        if (data[0].PatternCursor != lastPattern)
                        {
                            ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, trigger, options, userPrompt, false, true, false);
                        }

                        // The search stops as soon as an anchor is found, or when
                        // NextSearchPattern has no more candidates.
                        if (data[0].FindMiddleAnchor())
                        {
                            seriesDone = true;
                            // success!
                            continue;
                        }

                        // Move to the next search pattern.
                        seriesDone = !data[0].NextSearchPattern(ref search);
                    }
                    finally
                    {
                        CalDataSet.UnlockData(data);
                    }
                }
            }
            finally
            {
                CalDataSet.UnlockData(data);
            }


            // the show is over time to go home...
            if (meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }
            source.EnableFullScreen(false);
        }

        /// <summary>
        /// Reads all patterns on the Gamut dataset
        /// </summary>
        public static void ReadGamutSeries(CalMeter[] meters, GamutDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts)
        {
            TriggerReading trigger;

            // Use the new sensing method
            // Perform 100% white measurement, then perform pattern search base on 
            // calibration options percent while turning the L spectrum for any flash
            bool bPatternSense = options.UI_Options.PatternAutoSense && source.IsAutomated == false && meters.Length == 1;
            bool bPatternSenseCMF = options.UI_Options.UseSoftwareCMF;
            if (bPatternSense)
            {
                trigger = new TriggerReading(0, bPatternSenseCMF);
            }
            else
            {
                trigger = new TriggerReading(0, ReadTypes.XYZ, bPatternSenseCMF);
            }

            bool seriesDone = false;

            CalDataSet.LockData(data);
            try
            {
                if (!bPatternSense)
                {
                    GamutDataSet.GoToReference(data);

                    // Get the Ref White so we can set our pattern search trigger
                    if (!IOConductor.ContextIOCancled(theContexts))
                    {
                        ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, trigger, options, userPrompt, false, true, false);
                    }
                }
                GamutDataSet.GoToFirstPattern(data);
            }
            finally
            {
                CalDataSet.UnlockData(data);
            }
            GamutDataSet.GoToFirstPattern(data);

            // Each time this method is called the cursor positions change.  Therefore we go to the frist pattern and check 
            // if the first patters has been measured.  If not we we lock and measure that pattern then move to the next pattern.
            while (!seriesDone)
            {
                if (IOConductor.ContextIOCancled(theContexts))
                {
                    // stop reading when the IO has been cancelled.
                    break;
                }

                CalDataSet.LockData(data);
                try
                {
                    // The reference white was already read before the loop, so it is skipped
                    // unless sensing is on.
                    if (!data[0].AtReference || bPatternSense)
                    {
                        // if the current pattern has not been measured go ahead and measure it.
                        ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, trigger, options, userPrompt, false, true, false);
                    }

                    // Set the Y value for the next pattern 
                    if (meters[0].LastRead is XYZReadResult)
                    {
                        trigger.YTrigger = ((XYZReadResult)meters[0].LastRead).Y;
                    }

                    // Move to the next pattern so we can check the Y value.
                    seriesDone = !CalDataSet.NextPattern(data);
                }
                finally
                {
                    CalDataSet.UnlockData(data);
                }
            }
            // the show is over time to go home...
            if (meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }
            source.EnableFullScreen(false);
        }

        /// <summary>
        /// Reads all patterns on the GamutLumianceRamps dataset
        /// </summary>
        public static void ReadGamutLuminanceSeries(CalMeter[] meters, GamutLuminanceRampsDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts, MeterCommandTypes meterCommand)
        {
            TriggerReading trigger;

            // Use the new sensing method
            // Perform 100% white measurement, then perform pattern search base on 
            // calibration options percent while turning the L spectrum for any flash
            bool bPatternSense = options.UI_Options.PatternAutoSense && source.IsAutomated == false && meters.Length == 1;
            bool bPatternSenseCMF = options.UI_Options.UseSoftwareCMF;

            if (bPatternSense)
            {
                trigger = new TriggerReading(0, bPatternSenseCMF);
            }
            else
            {
                trigger = new TriggerReading(0, ReadTypes.XYZ, bPatternSenseCMF);
            }

            // The colours depend on the command: for example, ReadPrimaries gives red, green and
            // blue, and ReadAll gives seven colours.
            GamutColor[] colors = GetColorsForMeterCommand(meterCommand);

            foreach (GamutColor color in colors)
            {
                GamutLuminanceRampsDataSet.SetRamps(color, data);
                CalDataSet.LockData(data);
                try
                {
                    if (!bPatternSense)
                    {
                        GamutLuminanceRampsDataSet.GoTo100Percent(data);

                        // Get the Ref White so we can set our pattern search trigger
                        if (!IOConductor.ContextIOCancled(theContexts))
                        {
                            ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, trigger, options, userPrompt, false, true, false);
                        }
                        else
                        {
                            // Cancelling during the white read leaves the colour loop; the
                            // composite points are still updated afterwards.
                            break;
                        }
                    }
                    GamutLuminanceRampsDataSet.GoToFirstPattern(data);
                }
                finally
                {
                    CalDataSet.UnlockData(data);
                }
                GamutLuminanceRampsDataSet.GoToFirstPattern(data);

                // Only the filtered points of each ramp are read, and they are visited by pattern
                // index, not by NextPattern.
                foreach (int patternIndex in data[0].FilteredPoints.Select(point => point.PatternIndex))
                {
                    if (IOConductor.ContextIOCancled(theContexts))
                    {
                        // stop reading when the IO has been cancelled.
                        break;
                    }

                    CalDataSet.LockData(data);
                    try
                    {
                        CalDataSet.SetPosition(patternIndex, data);

                        // The 100% point was already read as the reference, so it is skipped
                        // unless sensing is on.
                        if (!data[0].At100Percent || bPatternSense)
                        {
                            // if the current pattern has not been measured go ahead and measure it.
                            ReadOneControlPattern(theContexts, patternIndex, meters, data, source, trigger, options, userPrompt, false, true, false);
                        }

                        // Set the Y value for the next pattern 
                        if (meters[0].LastRead is XYZReadResult)
                        {
                            trigger.YTrigger = ((XYZReadResult)meters[0].LastRead).Y;
                        }
                    }
                    finally
                    {
                        CalDataSet.UnlockData(data);
                    }
                }
            }

            // Composites are rebuilt only on the first dataset.
            data[0].UpdateCompositePoints();

            // the show is over time to go home...
            if (meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }
            source.EnableFullScreen(false);
        }

        /// <summary>
        /// Reads all patterns on the GamutSaturationRamps dataset
        /// </summary>
        public static void ReadGamutSaturationSeries(CalMeter[] meters, GamutSaturationRampsDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts, MeterCommandTypes meterCommand)
        {
            TriggerReading trigger;

            bool bPatternSense = options.UI_Options.PatternAutoSense && source.IsAutomated == false && meters.Length == 1;
            bool bPatternSenseCMF = options.UI_Options.UseSoftwareCMF;

            if (bPatternSense)
            {
                trigger = new TriggerReading(0, bPatternSenseCMF);
            }
            else
            {
                trigger = new TriggerReading(0, ReadTypes.XYZ, bPatternSenseCMF);
            }

            GamutColor[] colors = GetColorsForMeterCommand(meterCommand);

            foreach (GamutColor color in colors)
            {
                GamutSaturationRampsDataSet.SetRamps(color, data);
                GamutSaturationRampsDataSet.GoToFirstPattern(data);

                // Unlike luminance ramps, every filtered point is read here, including any 100%
                // point, because no reference read comes first.
                foreach (int patternIndex in data[0].FilteredPoints.Select(point => point.PatternIndex))
                {
                    if (IOConductor.ContextIOCancled(theContexts))
                    {
                        // stop reading when the IO has been cancelled.
                        break;
                    }

                    CalDataSet.LockData(data);
                    try
                    {
                            // if the current pattern has not been measured go ahead and measure it.
                            ReadOneControlPattern(theContexts, patternIndex, meters, data, source, trigger, options, userPrompt, false, true, false);
        
                        // Set the Y value for the next pattern 
                        if (meters[0].LastRead is XYZReadResult)
                        {
                            trigger.YTrigger = ((XYZReadResult)meters[0].LastRead).Y;
                        }
                    }
                    finally
                    {
                        CalDataSet.UnlockData(data);
                    }
                }
            }

            // the show is over time to go home...
            if (meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }
            source.EnableFullScreen(false);
        }

        /// <summary>
        /// Reads all patterns on the Cube dataset
        /// </summary>
        public static void ReadCubeSeries(CalMeter[] meters, CubeDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts, MeterCommandTypes meterCommand)
        {
            TriggerReading trigger = new TriggerReading(0, ReadTypes.XYZ, options.UI_Options.UseSoftwareCMF);

            bool seriesDone = false;

            // Start on the first pattern
            CalDataSet.GoToFirstPattern(data);

            // Each time this method is called the cursor positions may change.  Therefore we go to the frist pattern and check 
            // if the first patters has been measured.  If not we we lock and measure that pattern then move to the next pattern.
            while (!seriesDone)
            {
                if (IOConductor.ContextIOCancled(theContexts))
                {
                    // stop reading when the IO has been cancelled.
                    break;
                }

                CalDataSet.LockData(data);
                try
                {
                    // if the current pattern has not been measured go ahead and measure it.
                    ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, trigger, options, userPrompt, false, true, false);

                    // Move to the next pattern.
                    seriesDone = !CalDataSet.NextPattern(data);
                }
                finally
                {
                    CalDataSet.UnlockData(data);
                }
            }
            // the show is over time to go home...
            if (meters.ToList().Count > 0 && meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }
            source.EnableFullScreen(false);
        }

        /// <summary>
        /// Reads all patterns on the CGT dataset
        /// </summary>
        public static void ReadCGTSeries(CalMeter[] meters, CGTDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts, MeterCommandTypes meterCommand)
        {
            TriggerReading trigger = new TriggerReading(0, ReadTypes.XYZ, options.UI_Options.UseSoftwareCMF);

            bool seriesDone = false;

            // Start on the first pattern
            CalDataSet.GoToFirstPattern(data);

            // Each time this method is called the cursor positions may change.  Therefore we go to the frist pattern and check 
            // if the first patters has been measured.  If not we we lock and measure that pattern then move to the next pattern.
            int readCount = 0;
            while (!seriesDone)
            {
                if (IOConductor.ContextIOCancled(theContexts))
                {
                    // stop reading when the IO has been cancelled.
                    break;
                }

                CalDataSet.LockData(data);
                try
                {
                    readCount++;
                    // The remaining count is computed from the first dataset's active points. For
                    // example, with 10 active points the status shows 9 after the first read.
                    IOManager.Instance.OnBlockingIO_StatusChanged($"{data[0].ActiveDataPoints.Length - readCount} reads remaining.", true);
                    // if the current pattern has not been measured go ahead and measure it.
                    ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, trigger, options, userPrompt, false, true, false);

                    // A pause request is checked after each read. The wait blocks while the data
                    // lock is still held.
                    if (theContexts[0].PauseRequested)
                    {
                        theContexts[0].Pause.Reset();
                        theContexts[0].Pause.WaitOne();
                    }

                    // Move to the next pattern.
                    seriesDone = !CalDataSet.NextPattern(data);
                }
                finally
                {
                    CalDataSet.UnlockData(data);
                }
            }
            // the show is over time to go home...
            if (meters.ToList().Count > 0 && meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }
            source.EnableFullScreen(false);
        }

        private static GamutColor[] GetColorsForMeterCommand(MeterCommandTypes meterCommand)
        {
            GamutColor[] colors;
            switch (meterCommand)
            {
                case MeterCommandTypes.ReadWhiteAndPrimaries:
                    colors = new GamutColor[] { GamutColor.White, GamutColor.Red, GamutColor.Green, GamutColor.Blue };
                    break;
                case MeterCommandTypes.ReadPrimaries:
                    colors = new GamutColor[] { GamutColor.Red, GamutColor.Green, GamutColor.Blue };
                    break;
                case MeterCommandTypes.ReadWhiteAndSecondaries:
                    colors = new GamutColor[] { GamutColor.White, GamutColor.Cyan, GamutColor.Magenta, GamutColor.Yellow };
                    break;
                case MeterCommandTypes.ReadSecondaries:
                    colors = new GamutColor[] { GamutColor.Cyan, GamutColor.Magenta, GamutColor.Yellow };
                    break;
                case MeterCommandTypes.ReadAll:
                default:
                    colors = new GamutColor[] { GamutColor.White, GamutColor.Red, GamutColor.Green, GamutColor.Blue, GamutColor.Cyan, GamutColor.Magenta, GamutColor.Yellow }; ;
                    break;
            }

            return colors;
        }


        public static void ReadSpectrumSeries(CalMeter[] meters, GamutDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts)
        {
            ReadTypeInfo readInfo = new ReadTypeInfo(ReadTypes.Spectrum, options.UI_Options.UseSoftwareCMF);

            CalDataSet.LockData(data);
            try
            {
                // The reference is read once first to let the analyzer settle, then the first
                // pattern; that first reading is the reference white used later.
                GamutDataSet.GoToReference(data);

                if (!IOConductor.ContextIOCancled(theContexts))
                {
                    // wait long enough for the analyzer to stablize at peak levels
                    ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, readInfo, options, userPrompt, false, true, false);
                }

                GamutDataSet.GoToFirstPattern(data);

                if (!IOConductor.ContextIOCancled(theContexts))
                {
                    // first read a ref white
                    ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, readInfo, options, userPrompt, false, true, false);
                }
            }
            finally
            {
                CalDataSet.UnlockData(data);
            }

            // Now read the rest
            while (CalDataSet.NextPattern(data))
            {
                if (IOConductor.ContextIOCancled(theContexts))
                {
                    break;
                }

                if (!data[0].AtReference)
                {
                    // dont't read the ref white again, this is busy around here...
                    ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, readInfo, options, userPrompt, false, true, false);
                }
            }

            // the show is over time to go home...
            if (meters.ToList().Count > 0 && meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }
            source.EnableFullScreen(false);
        }

        /// <summary>
        /// Reads all patterns on the ColorChecker dataset
        /// </summary>
        public static void ReadColorCheckerSeries(CalMeter[] meters, ColorCheckerDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts)
        {
            TriggerReading trigger;

            // Use the new sensing method
            // Perform 100% white measurement, then perform pattern search base on 
            // calibration options percent while turning the L spectrum for any flash
            bool bPatternSense = options.UI_Options.PatternAutoSense && source.IsAutomated == false && meters.Length == 1;
            bool bPatternSenseCMF = options.UI_Options.UseSoftwareCMF;
            if(bPatternSense)
            {
                trigger = new TriggerReading(0, bPatternSenseCMF);
            }
            else
            {
                trigger = new TriggerReading(0, ReadTypes.XYZ, bPatternSenseCMF);
            }

            bool seriesDone = false;

            // Start on the first pattern 
            CalDataSet.GoToFirstPattern(data);

            // Each time this method is called the cursor positions change.  Therefore we go to the frist pattern and check 
            // if the first patters has been measured.  If not we we lock and measure that pattern then move to the next pattern.
            while (!seriesDone)
            {
                if (IOConductor.ContextIOCancled(theContexts))
                {
                    // stop reading when the IO has been cancelled.
                    break;
                }

                CalDataSet.LockData(data);
                try
                {
                    // if the current pattern has not been measured go ahead and measure it.
                    ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, trigger, options, userPrompt, false, true, false);

                    // Set the Y value for the next pattern 
                    if (meters[0].LastRead is XYZReadResult)
                    {
                        trigger.YTrigger = ((XYZReadResult)meters[0].LastRead).Y;
                    }

                    // Move to the next pattern so we can check the Y value.
                    seriesDone = !CalDataSet.NextPattern(data);
                }
                finally
                {
                    CalDataSet.UnlockData(data);
                }
            }

            // The composite data is built from the first dataset after every point has been read.
            data[0].UpdateCompositeData();
            // the show is over time to go home...
            if (meters.ToList().Count > 0 && meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }
            source.EnableFullScreen(false);
        }

        /// <summary>
        /// reads all the quadrants of the uniformity data set
        /// this uses the readoneControl pattern method to read the data.
        /// </summary>
        private static void DoUniformtyReadAll(CalMeter[] meters, UniformityDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, bool readSingleQuadrant, CalContext[] theContexts)
        {
            int startRow = 0;
            int startColumn = 0;
            // End values are exclusive. Single-quadrant mode narrows the range to a single cell at
            // the current row and column.
            int endRow = options.UniformityRows;
            int endColumn = options.UniformityColumns;

            if (readSingleQuadrant)
            {
                startRow = data[0].CurrentRow;
                startColumn = data[0].CurrentCol;
                endRow = startRow + 1;
                endColumn = startColumn + 1;
            }

            // Assumes same display for all calibrations. 
            CalContext theContext = theContexts[0];

            ReadTypeInfo readInfo = new ReadTypeInfo(ReadTypes.XYZ, options.UI_Options.UseSoftwareCMF);
            // walk the uniformity quads from left to right, top to bottom.
            if (options.UI_Options.UniformityReadDirection == UniformityReadDirections.LeftToRight)
            {
                for (int row = startRow; row < endRow; row++)
                {
                    Utility.ForEach(data, dataSet => { dataSet.CurrentRow = row; });
                    for (int col = startColumn; col < endColumn; col++)
                    {
                        // On a single-monitor wall every cell is read; otherwise only cells whose
                        // segment has a monitor ID set are read. A cell with no segment in a
                        // multi-monitor wall throws here.
                        bool singleMonitor = theContext.DisplayResponse.WallSegments.Count == 1;
                        DisplayWallSegment curSeg = theContext.DisplayResponse.WallSegments.FirstOrDefault(seg => seg.ZeroIndexCol == col && seg.ZeroIndexRow == row);
                        if (singleMonitor || curSeg.MonitorID != DisplayWallSegment.NotSet)
                        {
                            // type casting int to double isn't handled cross runtime, so explicitly setting the values
                            // and no nedd to set the propertychanged twice.
                            Utility.ForEach(data, dataSet => { dataSet.CurrentCol = col; });
                            if (!readSingleQuadrant)
                            {
                                DynamicControl monitorIDProp = theContext.DisplayResponse.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.MonitorID_Key);
                                DynamicControl showIDProp = theContext.DisplayResponse.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.ShowID_Key);

                                if (monitorIDProp != null && curSeg != null)
                                {
                                    if(showIDProp != null)
                                    {
                                        // The ID overlay is switched on before the monitor ID is
                                        // set; each change is followed by a one-second wait for
                                        // the display to apply it.
                                        showIDProp.Value = 1;
                                    }
                                    
                                    monitorIDProp.Value = curSeg.MonitorID.Value;
                                    Thread.Sleep(1000);
                                }
                                // Cancelling resets the display's ID controls before returning, so
                                // no ID overlay stays on screen.
                                if (userPrompt.GetUserResponse(string.Format(Localizer.LOC("CALIBRATE_WALL_SEGMENT"), col + 1, row + 1)) == System.Windows.Forms.DialogResult.Cancel)
                                {
                                    // clean up the monitor ID Property.
                                    MeasureDisplayCleanup(theContext);
                                    return;
                                }
                                if(monitorIDProp != null && curSeg != null && showIDProp != null)
                                {
                                    showIDProp.Value = 0;
                                    Thread.Sleep(1000);
                                }
                            }
                            // walk through the quad values of the current quad.
                            ReadQuadrant(meters, data, source, options, userPrompt, theContexts, readInfo);
                        }
                    }
                }
            }
            // This ordering is correct.
            // When patterns are sent out in column, they directly follow the above conventional way.
            // When patterns are sent out in row, the first set of row values correspond to the left-most column,
            // so, they need to be sorted before being sent out.
            // But the measurement records still follow the same order as the conventional order.
            // This is to write the unsorted files.
            else
            {
                for (int col = startColumn; col < endColumn; col++)
                {
                    Utility.ForEach(data, dataSet => { dataSet.CurrentCol = col; });
                    for (int row = startRow; row < endRow; row++)
                    {
                        bool singleMonitor = theContext.DisplayResponse.WallSegments.Count == 1;
                        DisplayWallSegment curSeg = theContext.DisplayResponse.WallSegments.FirstOrDefault(seg => seg.ZeroIndexCol == col && seg.ZeroIndexRow == row);
                        if (singleMonitor || curSeg.MonitorID != DisplayWallSegment.NotSet)
                        {
                            Utility.ForEach(data, dataSet => { dataSet.CurrentRow = row; });
                            if (!readSingleQuadrant)
                            {
                                System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.OK;
                                DynamicControl monitorIDProp = theContext.DisplayResponse.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.MonitorID_Key);
                                DynamicControl overwriteIDProp = theContext.DisplayResponse.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.ShowID_Key);

                                if (monitorIDProp != null && curSeg != null)
                                {
                                    if(overwriteIDProp != null)
                                    {
                                        overwriteIDProp.Value = 1;
                                    }

                                    monitorIDProp.Value = curSeg.MonitorID.Value;
                                    Thread.Sleep(1000);
                                }
                                
                                string calibrateWallSegmentStr = string.Format(Localizer.LOC("CALIBRATE_WALL_SEGMENT"), col + 1, row + 1);
                                if (!string.IsNullOrWhiteSpace(calibrateWallSegmentStr))
                                {
                                    // This prompt goes through UI_IUserInteraction, not the passed
                                    // userPrompt. An empty localized string skips the prompt and
                                    // continues as if the user had pressed OK.
                                    result = UI_IUserInteraction.GetUserResponse(calibrateWallSegmentStr);
                                }

                                if (result == System.Windows.Forms.DialogResult.Cancel)
                                {
                                    // clean up the monitor ID Property.
                                    MeasureDisplayCleanup(theContext);
                                    return;
                                }
                                if( monitorIDProp != null && curSeg != null && overwriteIDProp != null)
                                {
                                    overwriteIDProp.Value = 0;
                                }
                            }
                            // walk through the quad values of the current quad.
                            ReadQuadrant(meters, data, source, options, userPrompt, theContexts, readInfo);
                        }
                    }
                }
            }

            // clean up the monitor ID Property.
            MeasureDisplayCleanup(theContext);

            // the show is over time to go home...
            if (meters.ToList().Count > 0 && meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }

            source.EnableFullScreen(false);
        }

        public static void MeasureDisplayCleanup(CalContext calContext)
        {
            DynamicControl monitorIDProp = calContext.DisplayResponse.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.MonitorID_Key);
            DynamicControl overwriteIDProp = calContext.DisplayResponse.AvailableControls.FirstOrDefault(prop => prop.Key == CalDisplay.ShowID_Key);
            // Overwrite must be reset before the monitor ID, as the existing note says; the
            // monitor ID then returns to NotSet.
            if(overwriteIDProp != null) //reseting overwrite to 0, before resetting MonitorID
            {
                overwriteIDProp.Value = 0;
            }
            if (monitorIDProp != null)
            {
                monitorIDProp.Value = DisplayWallSegment.NotSet.Value;
            }
        }

        private static void ReadQuadrant(CalMeter[] meters, UniformityDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, CalContext[] theContexts, ReadTypeInfo readInfo)
        {
            // make sure we startbeginning the quad at the first point
            CalUISync.Instance.DoSendSync_(new SendOrPostCallback(a =>
                {
                    CalDataSet.GoToFirstPattern(data);
                }
            ));

            // read the first point,
            // init the source pattern and wait for the delay time
            ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, readInfo, options, userPrompt, false, true, false);

            // read the rest of the points
            bool atEnd = CalDataSet.NextPattern(data);
            // NextPattern returns true while more patterns remain, so the loop continues while
            // atEnd is true. Each further point waits two seconds before it is read.
            while (atEnd)
            {
                System.Threading.Thread.Sleep(2000);
                ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, readInfo, options, userPrompt, false, true, false);
                
                CalUISync.Instance.DoSendSync_(new SendOrPostCallback(a =>
                {
                    atEnd = CalDataSet.NextPattern(data);
                }
                ));

            }
        }

        /// <summary>
        /// Do a ANSI grid measurement.
        /// </summary>
        private static void DoAnsiReadAll(CalMeter[] meters, UniformityDataSet[] data, CalPatternSource source, IOptions options, IUserInteraction userPrompt, List<Tuple<int, int>> quadrants, CalContext[] theContexts)
        {
            // ANSI reads write only data[0], so exactly one dataset is required.
            if (data.Length != 1)
            {
                throw new ArgumentOutOfRangeException("Only a single dataset is allowed for ANSI readings");
            }

            // This changes the shared options: the run type becomes grayscale and the black/white
            // level family is selected. First() throws when no family has that key.
            theContexts[0].Options.UniformityRunType = RunType.GrayScale;
            theContexts[0].Options.SelectedGrayscaleLevels = theContexts[0].Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "Black_White");
            // step one build up the quad list
            int startRow = 0;
            int startColumn = 0;
            int endRow = options.UniformityRows;
            int endColumn = options.UniformityColumns;
            int rows = 0;
            int columns = 0;

            // manually determine the size of the grid
            foreach (Tuple<int, int> point in quadrants)
            {
                // Item1 is the column and Item2 the row. The grid size is the larger of the
                // highest requested index and the dataset's totals.
                rows = Math.Max(rows, point.Item2);
                columns = Math.Max(columns, point.Item1);
            }

            rows = Math.Max(rows, data[0].TotalRows);
            columns = Math.Max(columns, data[0].TotalCols);
            
            
            // An empty list is filled with every cell in read-direction order; this also changes
            // the list the caller passed in.
            if (quadrants.Count == 0)
            {
                if (options.UI_Options.UniformityReadDirection == UniformityReadDirections.LeftToRight)
                {
                    for (int row = startRow; row < endRow; row++)
                    {
                        for (int col = startColumn; col < endColumn; col++)
                        {
                            quadrants.Add(new Tuple<int, int>(col, row));
                        }
                    }
                }
                else
                {
                    for (int col = startColumn; col < endColumn; col++)
                    {
                        for (int row = startRow; row < endRow; row++)
                        {
                            quadrants.Add(new Tuple<int, int>(col, row));
                        }
                    }
                }
            }
            else
            {
                List<Tuple<int, int>> tempQuads = new List<Tuple<int, int>>();
                // go through and check and read only the specific quads
                if (options.UI_Options.UniformityReadDirection == UniformityReadDirections.LeftToRight)
                {
                    for (int row = startRow; row < endRow; row++)
                    {
                        IEnumerable<Tuple<int, int>> pointsInRow = quadrants.Where(point => point.Item2 == row);
                        List<int> sortedCols = new List<int>();
                        if (pointsInRow.Count() > 0)
                        {
                            // Duplicate cells are dropped and the rest are sorted in read order.
                            // Cells outside the options' row and column range are dropped too.
                            sortedCols = pointsInRow.Select(point => point.Item1).Distinct().OrderBy(val => val).ToList();
                        }
                        foreach (int col in sortedCols)
                        {
                            tempQuads.Add(new Tuple<int, int>(col, row));
                        }
                    }
                }
                else
                {
                    for (int col = startColumn; col < endColumn; col++)
                    {
                        IEnumerable<Tuple<int, int>> pointsInCol = quadrants.Where(point => point.Item1 == col);
                        List<int> sortedRows = new List<int>();
                        if (pointsInCol.Count() > 0)
                        {
                            sortedRows = pointsInCol.Select(point => point.Item2).Distinct().OrderBy(val => val).ToList();
                        }
                        foreach (int row in sortedRows)
                        {
                            tempQuads.Add(new Tuple<int, int>(col, row));
                        }
                    }
                }
                quadrants = tempQuads;
            }

            using (AutoResetEvent WaitHandle = new AutoResetEvent(false))
            {
                source.ShowPattern(new ANSI_Pattern(columns, rows, false), null, options, userPrompt, PatternShowTypes.DisplayNow, WaitHandle, "");
                WaitHandle.WaitOne(); // Black
            }

            ReadTypeInfo readInfo = new ReadTypeInfo(ReadTypes.XYZ, options.UI_Options.UseSoftwareCMF);
            foreach (Tuple<int, int> quad in quadrants)
            {
                int col = quad.Item1;
                int row = quad.Item2;

                data[0].CurrentRow = quad.Item2;
                data[0].CurrentCol = quad.Item1;
                if (userPrompt.GetUserResponse(string.Format(Localizer.LOC("CALIBRATE_WALL_SEGMENT"), col + 1, row + 1))
                    == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }

                // Cells where column plus row is odd get the inverted checker. For example, cell
                // (1,0) reads the inverted pattern first, then the normal one.
                bool isChecker = (col + row) % 2 == 1;
                CalDataSet.GoToFirstPattern(data);
                using (AutoResetEvent WaitHandle = new AutoResetEvent(false))
                {
                    source.ShowPattern(new ANSI_Pattern(columns, rows, !isChecker), null, options, userPrompt, PatternShowTypes.DisplayNow, WaitHandle, "");
                    WaitHandle.WaitOne(); // Black Pattern.
                }

                // read the first point,
                // init the source pattern and wait for the delay time
                ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, readInfo, options, userPrompt, false, false, false);
                // go to the next point
                CalDataSet.NextPattern(data);

                using (AutoResetEvent WaitHandle = new AutoResetEvent(false))
                {

                    source.ShowPattern(new ANSI_Pattern(columns, rows, isChecker), null, options, userPrompt, PatternShowTypes.DisplayNow, WaitHandle, "");
                    WaitHandle.WaitOne(); // White Pattern, not waiting here causes issues since we're now double
                                          // printing the ansi pattern.
                }
                ReadOneControlPattern(theContexts, data[0].GetCursorPosition(), meters, data, source, readInfo, options, userPrompt, false, false, false);
            }
            // the show is over time to go home...
            if (meters.ToList().Count > 0 && meters[0].PlaySound)
            {
                Sounds.PlaySeries();
            }
            source.EnableFullScreen(false);
        }

        /// <summary>
        /// Perform a single IO iteration of serially reading a meter, and updating the "last read" in the dataset
        /// </summary>
        internal static void ReadOne(CalContext[] contexts, int cursorPosition, CalMeter[] meters, CalDataSet[] data,
                                          CalPatternSource source, ReadTypeInfo currentReadInfo, IOptions currentOptions,
                                          IUserInteraction userPrompt, bool suppressUpdate)
        {
            // ReadOne always shows the pattern and closes full screen afterwards. The composite
            // points are rebuilt right after the single read so that the composite views stay in
            // step with it.
            ReadOneControlPattern(contexts, cursorPosition, meters, data, source, currentReadInfo, currentOptions, userPrompt, suppressUpdate, true, true);
            // Hack to support CCSG:
            if (data[0] is ColorCheckerDataSet)
            {
                (data[0] as ColorCheckerDataSet).UpdateCompositePoints();
            }
            else if (data[0] is GamutLuminanceRampsDataSet)
            {
                (data[0] as GamutLuminanceRampsDataSet).UpdateCompositePoints();
            }
        }


        /// <summary>
        /// Read multiple points.  Pausable version
        /// </summary>
        internal static void ReadMultipleControlPatternPausable(DisplayCommand displayCommand, CalContext[] contexts, int[] cursorPosition, CalMeter[] meters, CalDataSet[] data, CalPatternSource source, ReadTypeInfo currentReadInfo, IOptions currentOptions, IUserInteraction userPrompt, bool suppressUpdate, bool InitPattern, bool ClosePattern)
        {
            foreach (int position in cursorPosition)
            {
                if (contexts[0].PauseRequested)
                {
                    contexts[0].Pause.Reset();
                    contexts[0].Pause.WaitOne();
                }

                // This signals paused before blocking on the command's pause handle, and clears
                // the flag once the handle lets the read continue.
                displayCommand.IsPausedHandle.Set();
                displayCommand.PauseHandle.WaitOne();
                displayCommand.IsPausedHandle.Reset();

                ReadOneControlPattern(contexts, position, meters, data, source, currentReadInfo, currentOptions, userPrompt, suppressUpdate, InitPattern, ClosePattern);
                if (displayCommand is IFixedReadCommand)
                {
                    ((IFixedReadCommand)displayCommand).ReadsRemaing -= 1;
                }
                IOManager.Instance.OnBlockingIO_StatusChanged(displayCommand, true);
            }
        }


        // Non-pausable version, reads each of the given points in order.
        internal static void ReadMultipleControlPattern(CalContext[] contexts, int[] cursorPosition, CalMeter[] meters, CalDataSet[] data, CalPatternSource source, ReadTypeInfo currentReadInfo, IOptions currentOptions, IUserInteraction userPrompt, bool suppressUpdate, bool InitPattern, bool ClosePattern)
        {
            foreach (int position in cursorPosition)
            {
                ReadOneControlPattern(contexts, position, meters, data, source, currentReadInfo, currentOptions, userPrompt, suppressUpdate, InitPattern, ClosePattern);
            }
        }


        /// <summary>
        /// Perform a single IO iteration of serially reading a meter, and updating the "last read" in the dataset
        /// </summary>
        internal static void ReadOneControlPattern(CalContext[] contexts, int cursorPosition, CalMeter[] meters, CalDataSet[] data,
                                                   CalPatternSource source, ReadTypeInfo currentReadInfo, IOptions currentOptions,
                                                   IUserInteraction userPrompt, bool suppressUpdate, bool InitPattern, bool ClosePattern, string status_msg = "")
        {
            // Times the whole read plus its phases; the overall time is recorded in ReadsInfo from
            // the finally block even when the read is cancelled or throws, so every attempt
            // counts, not only successful ones.
            Stopwatch OverallRead = new Stopwatch();
            Stopwatch ShowPattern = new Stopwatch();
            Stopwatch DoRead = new Stopwatch();
            Stopwatch ProcessRead = new Stopwatch();
            Stopwatch SetPosition = new Stopwatch();

            OverallRead.Start();
            // Returning here happens before any lock is taken or any event is created, so a
            // cancelled run costs nothing and leaves the datasets and meters untouched.
            if (IOConductor.ContextIOCancled(contexts))
            {
                // if this method is called while when we are not taking readings 
                // we need to return immediatley.
                return;
            }

            ReadResult theReadResult;
            using (AutoResetEvent PatternShown = new AutoResetEvent(false))
            {
                // there will be 1 AutoResetEvent for each meter
                AutoResetEvent[] ReadingCompleted = new AutoResetEvent[meters.Length];
                for (int i = 0; i < ReadingCompleted.Length; i++)
                {
                    ReadingCompleted[i] = new AutoResetEvent(false);
                }

                // Lock down the display, meter, and the datasets
                CalDataSet.LockData(data);
                try
                {
                    // lock down the cursor position
                    SetPosition.Start();
                    AppLogger.LogMessage(LoggingCategory.General_Debug, string.Format("Getting Pattern for {0} cursors position {1}", data[0].GetType(), cursorPosition));
                    foreach (CalDataSet p in data)
                    {
                        // Every dataset must contain the cursor position; a missing position
                        // throws rather than writing the reading to the wrong point.
                        if (!p.SetPosition(cursorPosition))
                        {
                            throw new System.InvalidOperationException(string.Format("{0} not found during attempt to write.", cursorPosition));
                        }
                    }

                    SetPosition.Stop();

                    lock (source.SyncRoot)
                    {
                        PatternAdaptive3D_Spline GamutPattern3DLUT = contexts[0].Display.Pattern3DLUT;

                        double MinY = data[0].ColorSpace.MinY;
                        double MaxY = data[0].ColorSpace.MaxY;

                        // Confirm that the pattern was shown before reading.
                        bool patternShown = true;
                        // When InitPattern is false the pattern already on screen is measured as
                        // it is, and patternShown stays true, so the read always goes ahead.
                        if (InitPattern)
                        {
                            ShowPattern.Start();
                            ISourcePattern request = data[0].GetCurrentPattern();
                            request.MinY = MinY;
                            request.MaxY = MaxY;
                            source.ShowPattern(request, GamutPattern3DLUT, currentOptions, userPrompt, PatternShowTypes.DisplayNow, PatternShown, status_msg);

                            // wait until the pattern has been shown before we measure.
                            PatternShown.WaitOne();
                            ShowPattern.Stop();

                            // Anything other than ShowPatternResult.Read counts as not shown, and
                            // the branch below cancels IO for all contexts.
                            patternShown = source.LastPatternIOResult == ShowPatternResult.Read;
                        }

                        if (patternShown)
                        {
                            // now lock down the meter.
                            LockMeters(meters);
                            try
                            {
                                // Then, tell the meter(s) to start the measurement.
                                {
                                    DoRead.Start();
                                    int i;
                                    for (i = 0; i < meters.Length; i++)
                                    {
                                        meters[i].DoRead(ReadingCompleted[i], currentReadInfo);
                                    }
                                    // WaitHandle.WaitAll accepts at most 64 handles, which limits
                                    // how many meters can take part in one read.
                                    WaitHandle.WaitAll(ReadingCompleted);
                                    DoRead.Stop();
                                }

                                // now take the reading off of the meter.
                                ProcessRead.Start();
                                // Meter i writes to data[i] and contexts[i], so meters, data and
                                // contexts must be parallel arrays of equal length and order.
                                for (int i = 0; i < meters.Length; i++)
                                {
                                    // Get the reading off of the meter.
                                    theReadResult = meters[i].LastRead;


                                    // Now, put the reading into the dataset
                                    if (theReadResult.ValidRead)
                                    {
                                        data[i].SetCurrentData(theReadResult);

                                        // store the raw IR values for the gamut history
                                        if (data[i] is GamutDataSet && theReadResult is XYZReadResult)
                                        {
                                            double ir1 = (theReadResult as XYZReadResult).IR1;
                                            double ir2 = (theReadResult as XYZReadResult).IR2;

                                            // IR values are stored only when both are finite, so a
                                            // NaN or infinite value never reaches the gamut
                                            // history.
                                            if (!double.IsNaN(ir1) && !double.IsNaN(ir2)
                                                && !double.IsInfinity(ir1) && !double.IsInfinity(ir2))
                                            {
                                                ((GamutDataSet)data[i]).IR[data[i].GetCursorPosition()] = new double[] { ir1, ir2 };
                                            }
                                        }

                                        // History is written only when HistoryPointCount is
                                        // positive. Specialty patterns are labelled by their
                                        // pattern name and the others by the current window size.
                                        if (contexts[i].Options.HistoryPointCount > 0)
                                        {
                                            string windowSize;
                                            // build up the data to enter into the history
                                            if (source.LastPattern.IsSpecialty)
                                            {
                                                windowSize = source.LastPattern.PatternName;
                                            }
                                            else
                                            {
                                                windowSize = source.GetWindowSize();
                                            }

                                            contexts[i].Data.HistoryData.DuplicateMeasurement(data[i].CurrentSingleMeasure, windowSize);
                                        }
                                    }
                                    else
                                    {
                                        // invalid read, shoot the dog.
                                        IOConductor.CancelIO(contexts);
                                        // Returning here skips UnlockMeters's normal path but
                                        // still runs the finally blocks, so the meter locks and
                                        // dataset locks are released.
                                        return;
                                    }
                                }
                                ProcessRead.Stop();
                            }
                            finally
                            {
                                UnlockMeters(meters);
                            }
                        }
                        else
                        {
                            IOConductor.CancelIO(contexts);
                            return;
                        }

                        // Continuous and series callers pass false so the pattern stays full
                        // screen between reads; each series turns full screen off once it
                        // finishes.
                        if (ClosePattern)
                        {
                            source.EnableFullScreen(false);
                        }
                    }
                }
                finally
                {
                    OverallRead.Stop();
                    // The finally block disposes the per-meter events only after WaitAll has
                    // returned or the method has left early, so no meter is still waiting to
                    // signal a disposed event on the normal path.
                    _ReadsInfo.AddRead(OverallRead.Elapsed);
                    CalDataSet.UnlockData(data);
                    foreach (AutoResetEvent readingEvent in ReadingCompleted)
                    {
                        if (readingEvent != null)
                        {
                            readingEvent.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the pattern at the given position and stores the change against the previous reading as the ambient offset
        /// </summary>
        internal static void SetAmbientOffset(CalContext[] contexts, int cursorPosition, CalMeter[] meters, CalDataSet[] data,
                                          CalPatternSource source, ReadTypeInfo currentReadInfo, IOptions currentOptions,
                                          IUserInteraction userPrompt, bool LumaOnly)
        {
            if (IOConductor.ContextIOCancled(contexts))
            {
                // if this method is called while when we are not taking readings 
                // we need to return immediatley.
                return;
            }

            ReadResult theReadResult;
            using (AutoResetEvent PatternShown = new AutoResetEvent(false))
            {
                // there will be 1 AutoResetEvent for each meter
                AutoResetEvent[] ReadingCompleted = new AutoResetEvent[meters.Length];
                for (int i = 0; i < ReadingCompleted.Length; i++)
                {
                    ReadingCompleted[i] = new AutoResetEvent(false);
                }

                // Lock down the display, meter, and the datasets
                CalDataSet.LockData(data);
                try
                {
                    // lock down the cursor position
                    data.All(CalDataSetTemp => CalDataSetTemp.SetPosition(cursorPosition));

                    lock (source.SyncRoot)
                    {
                        ISourcePattern request = data[0].GetCurrentPattern();
                        request.MinY = data[0].ColorSpace.MinY;
                        request.MaxY = data[0].ColorSpace.MaxY;
                        // No 3D LUT is passed, so the ambient read shows the pattern without the
                        // pattern correction that normal reads use.
                        source.ShowPattern(request, null, currentOptions, userPrompt, PatternShowTypes.DisplayNow, PatternShown, "");

                        PatternShown.WaitOne();

                        if (source.LastPatternIOResult == ShowPatternResult.Read)
                        {
                            // now lock down the meter.
                            LockMeters(meters);
                            try
                            {
                                // Then, tell the meter to start the measurement.
                                int i;
                                for (i = 0; i < meters.Length; i++)
                                {
                                    meters[i].DoRead(ReadingCompleted[i], currentReadInfo);
                                }

                                WaitHandle[] syncEvents = ReadingCompleted;

                                WaitHandle.WaitAll(syncEvents);

                                for (int k = 0; k < meters.Length; k++)
                                {
                                    // Get the reading off of the meter.
                                    theReadResult = meters[k].LastRead;

                                    // Now, put the reading into the dataset
                                    if (theReadResult.ValidRead)
                                    {

                                        // This takes the point reading before and after
                                        // SetCurrentData on the same MeasureDataPoint. The offset
                                        // depends on SetCurrentData updating that object in place,
                                        // and is the after value minus the before value. For
                                        // example, Y 0.05 on the screen read and 0.30 with the
                                        // ambient light on gives an offset Y of 0.25.
                                        MeasureDataPoint originalData = data[k].GetCurrentSingleMeasure();

                                        double before_X, before_Y, before_Z;
                                        originalData.GetRawData(out before_X, out before_Y, out before_Z);

                                        data[k].SetCurrentData(theReadResult);

                                        double after_X, after_Y, after_Z;
                                        originalData.GetRawData(out after_X, out after_Y, out after_Z);


                                        // Luma-only mode sets X and Z to zero, so only the
                                        // luminance is corrected.
                                        if (LumaOnly)
                                        {
                                            currentOptions.AmbientOffset_X = 0;
                                            currentOptions.AmbientOffset_Y = after_Y - before_Y;
                                            currentOptions.AmbientOffset_Z = 0;
                                        }
                                        else
                                        {
                                            currentOptions.AmbientOffset_X = (after_X - before_X);
                                            currentOptions.AmbientOffset_Y = (after_Y - before_Y);
                                            currentOptions.AmbientOffset_Z = (after_Z - before_Z);
                                        }
                                    }
                                    else
                                    {
                                        // invalid read, shoot the dog.
                                        IOConductor.CancelIO(contexts);
                                        return;
                                    }
                                }
                            }
                            finally
                            {
                                UnlockMeters(meters);
                            }
                        }
                        else
                        {
                            IOConductor.CancelIO(contexts);
                            return;
                        }

                        source.EnableFullScreen(false);
                    }
                }
                finally
                {
                    CalDataSet.UnlockData(data);
                    foreach (AutoResetEvent readingEvent in ReadingCompleted)
                    {
                        if (readingEvent != null)
                        {
                            readingEvent.Dispose();
                        }
                    }
                }
            }
        }

        #region Methods for doing meter Sync -- non-UI thread

        private static void DoMeterCRTSync(object contextAsObject)
        {
            CalContext context = (CalContext)contextAsObject;
            GrayScaleDataSet data = context.Data.GrayScaleData;
            CalPatternSource source = context.Source;
            CalMeter meter = context.Meter;

            // Cancelled IO skips the sync entirely.
            if (IOConductor.ContextIOCancled(new CalContext[] { context }))
            {
                // if this method is called while when we are not taking readings 
                // we need to return immediatley.
                return;
            }

                using (AutoResetEvent PatternShown = new AutoResetEvent(false))
                {
                    using (AutoResetEvent Tuned = new AutoResetEvent(false))
                    {
                        // lock down the cursor position
                        lock (data.SyncRoot)
                        {
                            data.GoTo100Percent();

                            lock (source.SyncRoot)
                            {
                                ISourcePattern request = data.GetCurrentPattern();
                                request.MinY = data.ColorSpace.MinY;
                                request.MaxY = data.ColorSpace.MaxY;
                                source.ShowPattern(request, null, context.Options, context.UserPrompt, PatternShowTypes.DisplayNow, PatternShown, "");

                                // wait until the pattern has been shown before we measure.
                                PatternShown.WaitOne();

                                // note, we still need to perform a read, even if the pattern hasn't been displayed
                                if (source.LastPatternIOResult != ShowPatternResult.PatternNotShown)
                                {
                                    // This locks the meter object itself, not meter.SyncRoot as
                                    // the other paths do, so it is not mutually exclusive with
                                    // reads that lock SyncRoot.
                                    lock (meter)
                                    {
                                        meter.SyncToCRT(highPrecision: true, tuneCalibration: true);
                                    }
                                    source.EnableFullScreen(false);
                                }
                                else
                                {
                                    // invalid read, shoot the dog.
                                    IOConductor.CancelIO(new CalContext[] { context });
                                    return;
                                }
                            }
                        }
                    }
                }
        }


        /// <summary>
        /// Locks the list of meters
        /// </summary>
        private static bool LockMeters(CalMeter[] allMeters)
        {
            foreach (CalMeter meter in allMeters)
            {
                    // Meters are locked in array order and released in the same order. Callers
                    // passing the same meters in another order can deadlock.
                    Monitor.Enter(meter.SyncRoot);
            }

            return true;
        }

        /// <summary>
        /// Un-Locks the entire meter list
        /// </summary>
        private static void UnlockMeters(CalMeter[] allMeters)
        {
            foreach (CalMeter meter in allMeters)
            {
                    Monitor.Exit(meter.SyncRoot);
            }
        }
        #endregion

        private static MeterReadsInfo _ReadsInfo = new MeterReadsInfo();
    }
}
