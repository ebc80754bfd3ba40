/*
 * Runs a CGT cube calibration as a display command. It asks for one read of every CGT pattern
 * index and can correct those readings for drift over time. It then turns the measurements into
 * either a validation result or a generated LUT or profile, and pushes that to the display driver.
 * When drift tracking is on, the first UpdateReadParams call reads a matrix set and starts the
 * tracker's timers, and the first SetMeasuredState reads another set and stops them. The second
 * SetMeasuredState applies the corrections and calls DoCreateValidationOrGeneration. StepNo is the
 * counter that both SetMeasuredState and CurrentReadPositions depend on.
 */
using System;
using System.Collections.Generic;
using CalAppPlatform;
using CalWinCOM;
using System.Linq;
using System.IO;

namespace Cal.CalIO
{
    public class CGT_Calibrate : DisplayCommand, IFixedReadCommand
    {
        #region private fields
        CalData _calData;
        string _MDFF_Path;
        CalContext _IO_Context;
        /// <summary>
        /// A value of 16 selects the ExecuteCVT branch in DoCreateValidationOrGeneration, whose
        /// output goes to CVT_File; any other value generates through the CGT command.
        /// </summary>
        int _displayAction;
        CGTCommand _cgtcmd;
        /// <summary>
        /// Gates every DriftTracker read and correction except the StopTimers call in
        /// CleanUpOnCancel.
        /// </summary>
        bool _DoDriftTracking;

        bool _Completed;
        bool _CompletedSuccessfully;
        bool _IsInitialized;

        DriftMatrixTracker DriftTracker;
        /// <summary>
        /// Counts SetMeasuredState calls. Its value of 0, before any measurement, is the only state
        /// in which CurrentReadPositions returns read positions.
        /// </summary>
        int StepNo;
        #endregion
        #region constructors
        public CGT_Calibrate(CalData cd, string MDFF_Path, CalContext IO_Context, int displayAction, CGTCommand cgtcmd, bool DoDriftTracking)
        {
            _calData = cd;
            _MDFF_Path = MDFF_Path;
            _IO_Context = IO_Context;
            _displayAction = displayAction;
            _cgtcmd = cgtcmd;
            _DoDriftTracking = DoDriftTracking;
            BlockingType = BlockingStatusTypes.ReadBasedMessage;
            StatusMessage = "{r} Reads remaining";
            // StepNo is still 0 here, so this gets one position per CGT measurement. Example: 125
            // measurements give a count of 125 for the "{r}" placeholder. The call also sets
            // _IsInitialized as a side effect.
            ReadsRemaing = this.CurrentReadPositions().Length;

            // The tracker is always built, even when drift tracking is off, so CleanUpOnCancel can
            // call StopTimers on it unconditionally.
            DriftTracker = new DriftMatrixTracker(this.PauseHandle, this.IsPausedHandle, _calData.GamutData);
        }
        #endregion
        #region Implementation of DisplayCommand
        public override DisplayCommandTypes DisplayCommandType
        {
            get { return DisplayCommandTypes.CGTCubeCal; }
        }

        public override bool Completed { get { return _Completed; } }

        public override bool CompletedSuccessfully { get { return _CompletedSuccessfully; } }

        internal override RunType RunType { get { return RunType.CGT; } }
        #endregion

        internal override bool IsInitialized
        {
            get { return _IsInitialized; }
        }
        public int ReadsRemaing
        {
            get;
            set;
        }

        public override void SetMeasuredState(CalDisplay display)
        {
            // The first call closes the drift-tracking window and the second call does the
            // computation. Calls after the second leave the state unchanged.
            StepNo++;
            // With drift tracking off, the first call does nothing, and only the second call does
            // any work.
            if (StepNo == 1 && _DoDriftTracking)
            {
                DriftTracker.ReadMatrixSet();
                DriftTracker.StopTimers();
            }
            else if (StepNo == 2)
            {
                if (_DoDriftTracking)
                {
                    var actuals = new List<XML_DataSet_XYZData>();
                    // Copies every context measurement into the tracker's input format, keyed by
                    // colorspace index and carrying its read time.
                    foreach (MeasureDataPoint mdp in _IO_Context.Data.CGTData.Measurements)
                    {
                        actuals.Add(new XML_DataSet_XYZData() { Index = mdp.ColorspaceIndex, IsColorspaceIndex = true, X = mdp.X, Y = mdp.Y, Z = mdp.Z, ReadTime = mdp.ReadTimeStamp });
                    }
                    const bool keepImplicitWhites = true;
                    var correctedValues = DriftTracker.CookData(actuals, keepImplicitWhites);
                    AppLogger.LogMessage(LoggingCategory.AutoCalibration, "Applying Drift Tracking Corrections.");
                    foreach (var mdp in correctedValues)
                    {
                        // Writes the corrected XYZ back into the context's measurements by
                        // colorspace index, before the same context is handed to
                        // DoCreateValidationOrGeneration.
                        _IO_Context.Data.CGTData.Measurements.SetXYZfromColorspace(mdp.Index, mdp.X, mdp.Y, mdp.Z);
                    }
                }
                IOManager.Instance.OnBlockingIO_StatusChanged(Localizer.LOC("CGT_CALC_LUT"), false);
                // _CompletedSuccessfully is set before _Completed, so a caller that sees Completed
                // also sees the final success flag.
                _CompletedSuccessfully = DoCreateValidationOrGeneration(_IO_Context.DisplayResponse, _MDFF_Path, _IO_Context, _displayAction, _cgtcmd);
                _Completed = true;
            }
        }

        internal override int[] CurrentReadPositions()
        {
            int[] readPositions = new int[0];
            // After the first SetMeasuredState, this returns an empty array, so no further reads
            // are requested.
            if (StepNo == 0) // Initial
            {
                readPositions = _calData.CGTData.Measurements.Select(v => v.PatternIndex).ToArray();
            }
            _IsInitialized = true;
            return readPositions;
        }

        internal override void UpdateReadParams(CalContext currentContext, ReadTypeInfo readInfo, CalPatternSource source, CalMeter meter, IOptions options)
        {
            base.UpdateReadParams(currentContext, readInfo, source, meter, options);
            // Checking for an empty MatrixSets makes the initial matrix read and timer start
            // happen once, even if UpdateReadParams runs many times.
            if (DriftTracker.MatrixSets.Count == 0 && _DoDriftTracking)
            {
                DriftTracker.UpdateReadParams(currentContext, readInfo, source, meter, options);
                DriftTracker.ReadMatrixSet();
                DriftTracker.StartTimers();

            }
        }

        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            // The command issues no per-step display IO of its own; the work is driven by the read
            // positions and SetMeasuredState.
            return new NoOperationCommand();
        }

        public override void CleanUpOnCancel()
        {
            base.CleanUpOnCancel();
            // Stops the timers started in UpdateReadParams, so a cancelled run doesn't leave them
            // running.
            DriftTracker.StopTimers();
        }


        /// <summary>
        /// Returns false if the MDFF file is missing, if marshalling or the CGT command setup
        /// fails, if ExecuteCVT or ExecuteCGT fails, or if the driver rejects the result file. On
        /// success it calls DoDisplayCommit(true) and returns true.
        /// </summary>
        public static bool DoCreateValidationOrGeneration(DisplayHardwareResponse currentDisplay, string MDFF_Path, CalContext IO_Context, int displayAction, CGTCommand cgtcmd)
        {
            if (!File.Exists(MDFF_Path))
            {
                AppLogger.LogMessage(LoggingCategory.IO, "DoCreateValidationOrGeneration:  Invalid LastMDFFPath:  " + MDFF_Path);
                return false;
            }
            bool retVal = false;
            // Marshalling produces tempGamut, the input path used by both ExecuteCVT and
            // ExecuteCGT.
            retVal = Utility.MarshalMeasurementsToMDFF(MDFF_Path, IO_Context, out string tempGamut);
            if (!retVal)
            {
                return false;
            }

            CalColorLibCOM ccc = IO_Context.GetColorLibCOM();
            // GetTempPath ends with a separator, so this yields a file such as
            // "<temp>\mdff_results.csv". The validation branch keeps that name.
            string outputFileName = System.IO.Path.GetTempPath() + "mdff_results.csv";
            if (displayAction == 16)
            {

                if (MDFF_Path.ToLower().Contains("bt2020"))
                {
                    ccc.SetSkipPeakRGB(true);
                }
                if (MDFF_Path.ToLower().Contains("pqcalibrationresult_set"))
                {
                    ccc.SetSkipPQClipping(true);
                }
                IOManager.Instance.OnBlockingIO_StatusChanged(Localizer.LOC("CGT_CALC_VAL"), false);
                retVal = ccc.ExecuteCVT(tempGamut, outputFileName);
            }
            else
            {
                retVal = ccc.SetCGTCommand(cgtcmd.Command);
                // Example: Format "3dl" turns the name into "mdff_results.3dl" in the temp folder.
                outputFileName = Path.ChangeExtension(outputFileName, cgtcmd.Format);
                // "/iccprofileadvanced" is tested first because it contains "/iccprofile". Testing
                // in the other order would give advanced profiles an "icc" extension instead of
                // "icm".
                if (cgtcmd.Command.Contains("/iccprofileadvanced"))
                {
                    // ICC outputs are written beside the MDFF file, not in the temp folder.
                    outputFileName = Path.ChangeExtension(MDFF_Path, "icm");
                }
                else if (cgtcmd.Command.Contains("/iccprofile"))
                {
                    outputFileName = Path.ChangeExtension(MDFF_Path, "icc");
                }

                if (!retVal)
                {
                    AppLogger.LogMessage(LoggingCategory.IO, "SetCGTCommand failed. " + cgtcmd.Command);
                    return false;
                }

                AppLogger.LogMessage(LoggingCategory.IO, "SetCGTCommand OK: " + cgtcmd.Command);

                AppLogger.LogMessage(LoggingCategory.IO, "About to call ExecuteCGT:" + tempGamut + " --> " + outputFileName);
                retVal = ccc.ExecuteCGT(tempGamut, outputFileName);
                AppLogger.LogMessage(LoggingCategory.IO, string.Format("... Finished ExecuteCGT:   {0}:{1} --> {2}", retVal, tempGamut, outputFileName));

            }

            if (retVal)
            {
                if (displayAction == 16)
                {
                    AppLogger.LogMessage(LoggingCategory.IO, "Sending Validation results, " + outputFileName + " to driver via CVT_File().");
                    retVal = IO_Context.DisplayResponse.CVT_File(outputFileName);
                    AppLogger.LogMessage(LoggingCategory.IO, string.Format("  CVT_File({0} returned {1}.", outputFileName, retVal));
                }
                else
                {
                    // Matrix-ramp commands send either the ICC file or a pre/matrix/post file.
                    // Other commands send LUT files.
                    if (cgtcmd.IsMatrixRamp)
                    {
                        if (cgtcmd.Command.Contains("/iccprofile") || cgtcmd.Command.Contains("/iccprofileadvanced"))
                        {
                            retVal = IO_Context.DisplayResponse.CGT_ICC(outputFileName);
                        }
                        else
                        {
                            retVal = IO_Context.DisplayResponse.CGT_PreMatrixPost(outputFileName);
                        }
                    }
                    else
                    {
                        if (cgtcmd.Command.ToLower().Contains("cuberamp")) // Send both 1D and 3D LUTs
                        {
                            AppLogger.LogMessage(LoggingCategory.IO, "Sending both 1d and 3d LUTs to driver.");

                            // For a cube ramp, the two LUT files are named from the output file's
                            // stem. Example: "mdff_results.3dl" gives "mdff_results1d.txt" for
                            // CGT_Post and "mdff_results3d.3dl" for CGT_Lut, both in the temp
                            // folder.
                            string xFile = Path.GetFileNameWithoutExtension(outputFileName) + "1d.txt";
                            xFile = Path.Combine(Path.GetTempPath(), xFile);
                            retVal = IO_Context.DisplayResponse.CGT_Post(xFile);
                            AppLogger.LogMessage(LoggingCategory.IO, string.Format("  CGT_Post({0} returned {1}.", xFile, retVal));

                            xFile = Path.GetFileNameWithoutExtension(outputFileName) + "3d.3dl";
                            xFile = Path.Combine(Path.GetTempPath(), xFile);
                            retVal = IO_Context.DisplayResponse.CGT_Lut(xFile);
                            AppLogger.LogMessage(LoggingCategory.IO, string.Format("  CGT_Lut({0} returned {1}.", xFile, retVal));

                        }
                        else
                        {
                            AppLogger.LogMessage(LoggingCategory.IO, "Sending " + outputFileName + " to driver via CGT_Lut().");
                            retVal = IO_Context.DisplayResponse.CGT_Lut(outputFileName);
                            AppLogger.LogMessage(LoggingCategory.IO, string.Format("  CGT_Lut({0} returned {1}.", outputFileName, retVal));
                        }
                    }
                }

                if (retVal)
                {
                    AppLogger.LogMessage(LoggingCategory.IO, "ExecuteCGT succeeded.  Attempting write to display:  DoDisplayCommit.");
                    IO_Context.DoDisplayCommit(true);
                }
                else
                {
                    AppLogger.LogMessage(LoggingCategory.IO, "ExecuteCGT succeeded but final push to driver failed.");
                    return false;
                }
            }
            else
            {
                AppLogger.LogMessage(LoggingCategory.IO, "ExecuteC[VG]T failed.  " + tempGamut + ", " + outputFileName);
            }

            // Reached with retVal false only when the Execute call failed, because a failed driver
            // push already returned above.
            if (!retVal)
            {
                AppLogger.LogMessage(LoggingCategory.IO, string.Format("Failure while processing {0}.  Cancelling pending AppActions.", displayAction));
                return false;
            }
            return true;
        }
    }
}
