/*
 * Runs a 3D LUT calibration in one of two modes: it either measures every combination of the
 * active luminance ramp levels, or it measures only grey, red, green and blue ramps and builds the
 * full grid from those. The caller first reads IsInitialized, which queues the first batch of
 * patterns. GetCurrentIOCommand then issues a one-time LUT reset. After that, each
 * SetMeasuredState call collects the finished batch, applies drift correction, appends it to
 * Log.ProfileData and queues the next batch. Once the reads are done, GetCurrentIOCommand hands
 * out the final virtual cube command and marks the run completed, and SetInterpolatedData writes
 * the profile and builds the virtual LUT. A DriftMatrixTracker shares the run, taking matrix reads
 * at the start and end of the grid.
 */
using CalAppPlatform;
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


namespace Cal.CalIO
{
    public class RampsBasedLUT : DisplayCommand, IVirtualCubeCalibrateCommand, IProfileBasedCal, IFixedReadCommand
    {
        protected CalDisplay display;
        protected readonly CubeDataSet CubeData;
        private CubeCalibrationParameters CalibrationParameters;
        private IOptions OptionInfo;
        protected bool AllComplete { get; private set; }

        /// <summary>
        /// Takes drift matrix reads around the grid. Its MatrixSets feed FourColorDriftCorrection
        /// for every collected read and are copied into Log.DriftTracking.
        /// </summary>
        private DriftMatrixTracker DriftTracker;
        /// <summary>
        /// Lazy enumerator over the shuffled full grid. Each UpdateReadSteps call in full-grid mode
        /// pulls up to one batch from it.
        /// </summary>
        private IEnumerator<int> GridOfTargets;
        /// <summary>
        /// Snapshot of the active luminance ramp indexes taken at construction. The ramp-mode
        /// patterns, the read count and RampsToProfile all use this array, while GenerateTargets
        /// re-reads the ramp when the enumerator first runs.
        /// </summary>
        private ushort[] originalChromaRamp;
        public string ProfilePath { get; private set; }
        public int ReadsRemaing { get; set; }
        /// <summary>
        /// Running count of grid patterns queued so far. Completion is tested by comparing it with
        /// total_read.
        /// </summary>
        private int total_targets;
        private int total_read;
        /// <summary>
        /// As the read count might not be divisible by a number that will fit within the maximum number of read patterns,
        ///  we need to do one more read at unit end. To track this, if that requires another cycle, we must reset.
        /// </summary>
        private bool needsReset = true;
        /// <summary>
        /// Patterns of the batch being measured. SetMeasuredState uses it to pick which
        /// measurements belong to the current batch, and empties it on completion.
        /// </summary>
        private int[] _CurrentReadPositions = new int[0];
        private bool _IsInitialized = false;
        private bool WrittenFinalLUT = false;
        /// <summary>
        /// Set on the first UpdateReadSteps call that finds fewer patterns left than a full batch.
        /// </summary>
        private bool IsGridExhausted = false;
        /// <summary>
        /// Read grey ramps to generate the LUT for the cube
        /// </summary>
        public RampsBasedLUT(
            CubeCalibrationParameters legacyInfo, 
            string profilePath, 
            GamutDataSet gamutData)
        {
            CalibrationParameters = legacyInfo;
            DriftTracker = new DriftMatrixTracker(PauseHandle, IsPausedHandle, gamutData);
             
            CubeData = CalibrationParameters.CubeData;
            OptionInfo = CalibrationParameters.OptionInfo;
            display = legacyInfo.Display;
            ReadsBlack = true;
            ReadsWhite = true;
            ProfilePath = profilePath;

            // Only the count of levels is used here, so n levels give n cubed reads for the full
            // grid.
            originalChromaRamp = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
            var chromaMember = originalChromaRamp.Count();
            if (OptionInfo.SelectedCubeDescription.IsFullGridAvailable)
            {
                ReadsRemaing = chromaMember * chromaMember * chromaMember;
            }
            else
            {
                // Each non-black level gives four patterns (grey, red, green, blue), and at black
                // all four collapse into one after Distinct. For example, 5 levels give (5 - 1) *
                // 4 + 1 = 17 reads.
                ReadsRemaing = (chromaMember - 1) * 4 + 1;
            }

        }
        /// <summary>
        /// Comute the targets that need to be read
        /// </summary>
        /// <returns></returns>
        IEnumerable<int> GenerateTargets()
        {
            // Holds all n cubed packed RGB targets before they are reordered.
            var list = new List<int>();
            var chromaRamps = CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts();
            foreach (ushort rI in chromaRamps)
            {
                foreach (ushort gI in chromaRamps)
                {
                    foreach (ushort bI in chromaRamps)
                    {
                        list.Add(CubeCollection.PackTo32Bit(rI, gI, bI));

                    }
                }
            }
            
            //Perform a maximum spacing  random to get an even heat transfer from the edges
            var randomOrder = Utility.RandomizeHiLow(list, 381);
            var pattern = new int[list.Count()];
            for (int j = 0; j < list.Count(); j++)
            {
                pattern[j] = list[randomOrder[j]];
            }

            // Because this method is an iterator, none of this code runs until the enumerator
            // first moves. That happens in UpdateReadSteps, called from IsInitialized.
            foreach (var index in pattern)
            {
                yield return index;
            }
            
        }
        /// <summary>
        /// Update the targets that need to be read
        /// </summary>
        private void UpdateReadSteps()
        {
            var CurrentReadPositions = new List<int>();
            // Batch size comes from application settings and caps how many grid patterns one
            // measurement cycle holds.
            var measurmentUnit = Cal.CalIO.Properties.Settings.Default.RampsBasedLUT_BatchSize;
            if (OptionInfo.SelectedCubeDescription.IsFullGridAvailable)
            {
                int itemcount = 0;
                while (GridOfTargets.MoveNext())
                {
                    var patternIndex = GridOfTargets.Current;
                    CurrentReadPositions.Add(patternIndex);
                    itemcount++;
                    // Stops after a full batch so the remaining targets stay in the enumerator for
                    // later calls.
                    if (itemcount >= measurmentUnit)
                    {
                        break;
                    }
                }
                total_targets += itemcount;
                // With 125 targets and a batch of 50, the calls get 50, 50 and 25 items, and the
                // third call marks the grid exhausted and stops the drift timers. The following
                // call gets 0 items, finds the grid already exhausted and takes one more drift
                // matrix read.
                if (itemcount < measurmentUnit) {
                    if (IsGridExhausted)//try to make the drift counter catch up. 
                    {
                        DriftTracker.ReadMatrixSet();
                    }
                    IsGridExhausted = true;
                    DriftTracker.StopTimers();
                }

            } 
            else
            {
                // Ramp mode queues all of its patterns in a single batch, so this branch produces
                // the same list on every call.
                var whiteValue = originalChromaRamp.Max();
                var blackValue = originalChromaRamp.Min();
                foreach (var rawValue in originalChromaRamp)
                {
                    //perfect chroma ramp
                    CurrentReadPositions.Add(CubeCollection.PackTo32Bit(rawValue, rawValue, rawValue));
                    //lighten red to catch the transform from primary shift to linear
                    CurrentReadPositions.Add(CubeCollection.PackTo32Bit(rawValue, blackValue, blackValue));
                    //lighten green to copy
                    CurrentReadPositions.Add(CubeCollection.PackTo32Bit(blackValue, rawValue, blackValue));
                    //lighten blue to copy
                    CurrentReadPositions.Add(CubeCollection.PackTo32Bit(blackValue, blackValue, rawValue));
                }
            }
            StatusMessage = Localizer.LOC("READING_RAMPS_LUT");
            // Distinct removes the repeats at the black level, where the grey, red, green and blue
            // patterns all pack to the same value.
            _CurrentReadPositions = CurrentReadPositions.Distinct().ToArray();
            this.BlockingType = BlockingStatusTypes.ReadBasedMessage;

        }

        public override void SetMeasuredState(CalDisplay display)
        {
            // Completion needs either ramp mode or a grid that is exhausted with every queued
            // target read. Since total_read is updated further down, a full-grid run finishes on
            // the call after the last batch was collected. In that earlier call, UpdateReadSteps
            // found nothing left and queued an empty batch.
            if (!OptionInfo.SelectedCubeDescription.IsFullGridAvailable || (IsGridExhausted && total_read == total_targets))
            {
                // Completion is held back until the reset has been issued and the first batch
                // exists.
                if (!needsReset && this._IsInitialized)
                {
                    AllComplete = true;
                    _CurrentReadPositions = new int[0];
                    return;
                }

            }
            var validProfileData = new List<XML_DataSet_XYZData>();
            // One correction object is built per call from the drift matrix sets taken so far, and
            // every read in this batch is corrected with it.
            var tracker = new FourColorDriftCorrection(DriftTracker.MatrixSets);
            int total_valid = 0;
            foreach (var data in CubeData.Measurements)
            {
               
                //skip unintended reads
                if (data.IsSet && _CurrentReadPositions.Contains(data.PatternIndex))
                {
                    var rawData = new XML_DataSet_XYZData { Index = Colorspace.EncodeRGB_Index(data.RedIndex, data.GreenIndex, data.BlueIndex), IsColorspaceIndex = true, X = data.X, Y = data.Y, Z = data.Z, ReadTime = data.ReadTimeStamp };
                    var driftCorrected = tracker.CorrectRead(rawData);
                    validProfileData.Add(driftCorrected);
                    total_valid++;
                }
                else if (data.IsSet == false && _CurrentReadPositions.Contains(data.PatternIndex))
                {
                    // A pattern in the batch that has no measurement stops an attached debugger
                    // here. The read is left out of the counts either way.
                    Debugger.Break();
                }
                
            }
            total_read += total_valid;
            ReadsRemaing -= total_valid;
            // Concatenates into a new array so earlier batches stay in front of this one in
            // Log.ProfileData. In ramp mode, SetInterpolatedData later replaces this array with a
            // synthesized grid.
            var finalArray = new XML_DataSet_XYZData[Log.ProfileData.Length + validProfileData.Count];
            Log.ProfileData.CopyTo(finalArray, 0);
            validProfileData.CopyTo(finalArray, Log.ProfileData.Length);
            Log.ProfileData = finalArray;
            Log.DriftTracking = DriftTracker.MatrixSets.ToArray();
            Log.HasFullProfile = true;
            // Queues the next batch only after this one is logged, because UpdateReadSteps
            // replaces _CurrentReadPositions.
            UpdateReadSteps();
        }
        public override DisplayCommandTypes DisplayCommandType
        {
            get { return DisplayCommandTypes.FullCubeCal; }
        }

        internal override RunType RunType
        {
            get { return RunType.Cube; }
        }
        internal override int[] CurrentReadPositions()
        {
            // The first call after the reset, with no drift matrix read yet, takes a baseline
            // drift read and starts the timers before any pattern of the grid is measured.
            if (DriftTracker.MatrixSets.Count == 0 && !needsReset)//grey ramps read first
            {
                DriftTracker.ReadMatrixSet();
                DriftTracker.StartTimers();
            }
            return _CurrentReadPositions;
        }

        internal override bool IsInitialized
        {
            get 
            {
                // The first access builds the target enumerator and the first batch, so the
                // positions exist before GetCurrentIOCommand or CurrentReadPositions are used.
                if (!_IsInitialized){
                    GridOfTargets = GenerateTargets().GetEnumerator();
                    UpdateReadSteps();
                    _IsInitialized = true;
                }
                return _IsInitialized; 
            }
        }

        public override bool Completed
        {
            get { 
                // Both branches return WrittenFinalLUT. The command counts as done once
                // GetCurrentIOCommand has handed out the final cube command.
                if (WrittenFinalLUT)
                {
                    return true;
                }
                else
                {
                    return WrittenFinalLUT;
                }
            }
        }

        public override bool CompletedSuccessfully
        {
            get { return Completed; }
        }

        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            // The final cube command takes priority over everything else. It is returned once
            // AllComplete is set by SetMeasuredState, and it flips Completed to true.
            if (AllComplete)
            {
                WrittenFinalLUT = true;
                return new VirutalSetCubeIOCommand(this,true,
                                                    this.CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts(),
                                                    this.CubeData.ChromaRamps.GetActiveBitIndexesAsShorts(), 
                                                    false,
                                                    false);
            }
            // The reset is returned once. Clearing needsReset allows both the drift baseline read
            // in CurrentReadPositions and the completion check in SetMeasuredState to proceed.
            if (needsReset)
            {
                needsReset = false;
                return new Reset_3D_LUT();
            }
            // Between the reset and completion, the command has no device action and only waits
            // for reads.
            return new NoOperationCommand();
        }

        public void SetInterpolatedData(CubeLUT_Control_Virtual controlsToSet)
        {
            // In ramp mode the measured log holds only ramp reads, so it is replaced by the full
            // grid synthesized from those ramps before anything is written.
            if (!OptionInfo.SelectedCubeDescription.IsFullGridAvailable) 
            {
                var data = RampsToProfile().ToArray();
                this.Log.ProfileData = data;
            }
            this.Log.HasFullProfile = true;
            var path = ProfilePath;
            // The profile is written to ProfilePath before interpolation, using the profile-only
            // part of the log.
            Bootstrapper.WriteCubeProfile(Log.GetProfileOnlyData(), path);
            using (var localOptions = new OptionsMaster("interpolate"))
            {
                // Works on a disposable copy of the options restored from their serialized form,
                // so the interpolation settings stay local to this block.
                localOptions.RestoreSerializedData(OptionInfo.GetSerializedData());
                var unified = new DisplayCharacterization(Log.ProfileData, localOptions.Is8Bit, localOptions.IsVideoLevels);
                var dummyFirstIndex = (short)CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts().First();
                var dummyLastIndex = (short)CubeData.LuminanceRamps.GetActiveBitIndexesAsShorts().Last();
                var red = new List<short>();
                var green = new List<short>();
                var blue = new List<short>();
                // Generates base ramps between the first and last active luminance indexes.
                // ResizeProfileDetail then uses them to resample the measured characterization.
                LogToProfile.GenerateBasicRamps(dummyFirstIndex, dummyLastIndex, true, out red, out green, out blue);

                var resized = new TargetingInfo(unified, unified.Is8Bit, unified.IsVideoLevels, localOptions);
                var manipulatedMeasuredData = LogToProfile.ResizeProfileDetail(resized,
                    red.ToArray(), green.ToArray(), blue.ToArray(),
                    new List<INN_Node>() { });
                // Retargets with the display's auto-cal bit depth but the video-level setting from
                // the local options. This sets the cube range before the virtual LUT is built with
                // full-gamut targeting.
                var normal = new TargetingInfo(manipulatedMeasuredData, display.AutoCalPoints.Is8Bit, localOptions.IsVideoLevels, localOptions);
                RetargetLutManager.SetAutoCubeRangeForProfile(display.AutoCalPoints, normal, display.Cube_LUT.AvailableIndexes);
                RetargetLutManager.BuildVirtualLut(manipulatedMeasuredData, (CubeLUT_Control)controlsToSet, localOptions, TargetingMode.FullGamut, Localizer.LOC("CALCULATE_FINAL_CUBE"));

            }
        }

        internal override void UpdateReadParams(CalContext currentContext, ReadTypeInfo readInfo, CalPatternSource source, CalMeter meter, IOptions options)
        {
            base.UpdateReadParams(currentContext, readInfo, source, meter, options);
            // Passes the same context, pattern source and meter to the drift tracker, so its
            // matrix reads use the same setup as the pattern reads.
            DriftTracker.UpdateReadParams(currentContext, readInfo, source, meter, options);
        }

        public List<XML_DataSet_XYZData> RampsToProfile()
        {
            // Holds one level per ramp step, and the red, green and blue parts of these levels are
            // summed to predict any RGB combination.
            MultiMatrixLevel[] matrixLevels = new MultiMatrixLevel[originalChromaRamp.Length];
            var whiteValue = originalChromaRamp.Last();
            var blackValue = originalChromaRamp.First();
            var whiteRGBkey = Colorspace.EncodeRGB_Index(blackValue, blackValue, blackValue);

            var contrastRatioColor = originalChromaRamp[0];
            bool adjustBlackToTarget = OptionInfo.UseMeasuredBlack || OptionInfo.AdjustBlackToTarget;
            XYZ blackPoint;
            List<MeasureDataPoint> checkData = new List<MeasureDataPoint>();
            var black = CubeData.GetSingleMeasureByColorspace(Colorspace.EncodeRGB_Index(blackValue, blackValue, blackValue));
            // When black was not measured, its chromaticity is estimated from the grey steps above
            // it. Linear splines over their Y values give x and y, which are evaluated at the
            // black level target. The target is floored at 1e-11 so it stays positive, and X and Z
            // are then derived from that x, y and Y.
            if (black.IsSet == false)
            {
                //LUTs cannot guarantee the blackpoint, but we can project it conservatively
                for (int idx = 1; idx < originalChromaRamp.Length; idx++)//the first value of black cannot come out higher than second value black
                {
                    ulong value = Colorspace.EncodeRGB_Index(originalChromaRamp[idx], originalChromaRamp[idx], originalChromaRamp[idx]);
                    MeasureDataPoint data = CubeData.GetSingleMeasureByColorspace(value);
                    checkData.Add(data);
                }
                var nModels = LinearSpline.Interpolate(checkData.Select(point => point.Y), checkData.Select(point => point.x));
                var yModelsFromTargetOutput = LinearSpline.Interpolate(checkData.Select(point => point.Y), checkData.Select(point => point.y));
                var safeBlackY = Math.Max(OptionInfo.BlackLevelTarget, 1e-11);
                var Nestimate = nModels.Interpolate(safeBlackY);
                var Yestimate = yModelsFromTargetOutput.Interpolate(safeBlackY);
                double X, Z;
                Formulas.XZ(Nestimate, Yestimate, safeBlackY, out X, out Z);
                blackPoint = new XYZ(X, safeBlackY, Z);
            }
            else
            {
                blackPoint = black.XYZ;
            }
            //set the whitepoint incase the target is different
            //the chroma path hits 100% white, but fundementally white can be very different, shifted to the left
            var white = CubeData.GetSingleMeasureByColorspace(Colorspace.EncodeRGB_Index(whiteValue, whiteValue, whiteValue));
            // Index 0 is the black step, so it gets a default-constructed level instead of one
            // built from measured primaries.
            matrixLevels[0] = new MultiMatrixLevel();
            for (int idx = 1; idx < originalChromaRamp.Length; idx = idx + 1)
            {
                ulong masterKey = Colorspace.EncodeRGB_Index(originalChromaRamp[idx], originalChromaRamp[idx], originalChromaRamp[idx]);
                ulong redRGBKey = Colorspace.EncodeRGB_Index(originalChromaRamp[idx], contrastRatioColor, contrastRatioColor);
                ulong greenRGBKey = Colorspace.EncodeRGB_Index(contrastRatioColor, originalChromaRamp[idx], contrastRatioColor);
                ulong blueRGBKey = Colorspace.EncodeRGB_Index(contrastRatioColor, contrastRatioColor, originalChromaRamp[idx]);
                ulong cyanRGBKey = Colorspace.EncodeRGB_Index(contrastRatioColor, originalChromaRamp[idx], originalChromaRamp[idx]);
                ulong magentaRGBKey = Colorspace.EncodeRGB_Index(originalChromaRamp[idx], contrastRatioColor, originalChromaRamp[idx]);
                ulong yellowRGBKey = Colorspace.EncodeRGB_Index(originalChromaRamp[idx], originalChromaRamp[idx], contrastRatioColor);

                // The black point is subtracted from every read here and added back once per
                // synthesized point. Summing three channels therefore counts black only once.
                var baseWhite = CubeData.GetSingleMeasureByColorspace(masterKey).XYZ - blackPoint;
                var redWhite = CubeData.GetSingleMeasureByColorspace(redRGBKey).XYZ - blackPoint;
                var greenWhite = CubeData.GetSingleMeasureByColorspace(greenRGBKey).XYZ - blackPoint;
                var blueWhite = CubeData.GetSingleMeasureByColorspace(blueRGBKey).XYZ - blackPoint;
                double x_white, y_white;
                // Only the chromaticity of the grey step is kept, and it becomes this level's
                // white point.
                Formulas.xyz(baseWhite.X, baseWhite.Y, baseWhite.Z, out x_white, out y_white, out _);
                var mmPackage = new CalGamut(originalChromaRamp[idx].ToString());
                mmPackage.CalculateYn = false;
                // Each primary is set against the grey step's Y, which ties the matrix at this
                // level to that level's luminance.
                mmPackage.Red.SetAll(redWhite.X, redWhite.Y, redWhite.Z, baseWhite.Y);
                mmPackage.Green.SetAll(greenWhite.X, greenWhite.Y, greenWhite.Z, baseWhite.Y);
                mmPackage.Blue.SetAll(blueWhite.X, blueWhite.Y, blueWhite.Z, baseWhite.Y);
                mmPackage.White.SetAll(x_white, y_white);
                mmPackage.ProcessGamutUpdate();
                matrixLevels[idx] = new MultiMatrixLevel(mmPackage, baseWhite.Y);
            }

            var finalData = new List<XML_DataSet_XYZData>();
            // Synthesizes n cubed points by adding the red part of the red channel's level, the
            // green part of the green channel's level, the blue part of the blue channel's level,
            // and black. For example, with 5 levels, (2, 0, 4) gives matrixLevels[2].Red +
            // matrixLevels[0].Green + matrixLevels[4].Blue + blackPoint, and 125 points result.
            for (int redIdx = 0; redIdx < originalChromaRamp.Length; redIdx++)
            {
                //colorspace matrix, level relationship
                for (int greenIdx = 0; greenIdx < originalChromaRamp.Length; greenIdx++)
                {
                    for (int blueIdx = 0; blueIdx < originalChromaRamp.Length; blueIdx++)
                    {
                        var red_value = originalChromaRamp[redIdx];
                        var green_value = originalChromaRamp[greenIdx];
                        var blue_value = originalChromaRamp[blueIdx];
                        var redXYZ = matrixLevels[redIdx].Red;
                        var greenXYZ = matrixLevels[greenIdx].Green;
                        var blueXYZ = matrixLevels[blueIdx].Blue;

                        var colorSpaceIndex = Colorspace.EncodeRGB_Index(red_value, green_value, blue_value);
                        var addedXYZ = redXYZ + greenXYZ + blueXYZ + blackPoint;
                        var data = new XML_DataSet_XYZData { IsColorspaceIndex = true, Index = colorSpaceIndex, X = addedXYZ.X, Y = addedXYZ.Y, Z = addedXYZ.Z };
                        finalData.Add(data);
                    }
                }
            }
            return finalData;
        }
    }

}
