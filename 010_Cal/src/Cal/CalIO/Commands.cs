/*
 * Defines the display I/O commands. Each one exposes IsLongRunning and does its work in Execute
 * against a CalDisplay. Most commands read current values from the display, let a parent or source
 * object adjust copies through GetChange, write the results back with the display's setters, and
 * then request a standard or full update. The grayscale commands walk the points of
 * ActiveGrayscaleLUT, the gamut commands work one GamutColor at a time, and the cube commands hand
 * interpolated data to the display's 3D LUT paths. SendDataCommand turns a measurement set into a
 * comma-separated string and sends it according to the run type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Applies a change made at one grayscale level to the whole LUT: the chosen level gets the
    /// exact new values, and every other point is scaled by the same relative change.
    /// </summary>
    class AdjustWhitePointIOCommand : IDisplayIOCommand
    {
        #region IDisplayIOCommand Members

        /// <summary>
        /// Supplies the level being adjusted and, through GetChange, the desired red, green, blue
        /// and gamma values and which component they apply to.
        /// </summary>
        IGrayscaleSingleComponent parent;

        public bool IsLongRunning { get { return false; } }

        #endregion

        public bool RedActive { get; set; }
        public bool GreenActive { get; set; }
        public bool BlueActive { get; set; }
        public bool WhiteActive { get; set; } 

        public AdjustWhitePointIOCommand(IGrayscaleSingleComponent parent)
        {
            this.parent = parent;
        }

        public void Execute(CalDisplay myDisplay)
        {
            double oldRed, oldGreen, oldBlue;
            double newRed, newGreen, newBlue, newGamma;
            LuminanceTypes component;
            Int32 activeCount = 0;

            if (this.RedActive)
            {
                activeCount++;
            }
            if (this.GreenActive)
            {
                activeCount++;
            }            
            if (this.BlueActive)
            {
                activeCount++;
            }

            // The current values at the parent's level are copied into the new* variables, so any
            // component that GetChange leaves alone keeps its current value.
            int level = this.parent.Level;
            
            oldRed = myDisplay.GetRed(level);
            oldGreen = myDisplay.GetGreen(level);
            oldBlue = myDisplay.GetBlue(level);
            double oldGamma = myDisplay.GetGamma(level);

            newRed = oldRed;
            newGreen = oldGreen;
            newBlue = oldBlue;
            newGamma = oldGamma;

            GrayscaleLUTPoint dataPoint = myDisplay.ActiveGrayscaleLUT.LUT[level];
            this.parent.GetChange(ref newRed, ref newGreen, ref newBlue, ref newGamma, out component);

            // Relative change per channel: if old red is 50 and new red is 55, deltaR is 0.1, so
            // another point at red 20 becomes 20 * 0.1 + 20 = 22. A zero old value gives a delta
            // of 0, which leaves that channel unchanged elsewhere and avoids dividing by zero.
            double deltaR;
            if (oldRed != 0)
            {
                deltaR = (newRed - oldRed) / oldRed;
            }
            else
            {
                deltaR = 0.0;
            }
            double deltaG = (oldGreen != 0) ? (newGreen - oldGreen) / oldGreen : 0.0;
            double deltaB = (oldBlue != 0) ? (newBlue - oldBlue) / oldBlue : 0.0;

            double storeR, storeG, storeB;
            // The loop also visits the primary level, where the exact new values are stored
            // instead of scaled ones. Values are re-read per point, so each point scales from its
            // own current level.
            foreach (GrayscaleLUTPoint currentPoint in myDisplay.ActiveGrayscaleLUT.LUT.Values)
            {
                bool primaryPoint = (currentPoint.BitLevel == level);
                oldRed = myDisplay.GetRed(currentPoint.BitLevel);
                oldGreen = myDisplay.GetGreen(currentPoint.BitLevel);
                oldBlue = myDisplay.GetBlue(currentPoint.BitLevel);
                double currentGamma = myDisplay.GetGamma(currentPoint.BitLevel);
                if (!primaryPoint)
                {
                    storeR = (oldRed * deltaR) + oldRed;
                    storeG = (oldGreen * deltaG) + oldGreen;
                    storeB = (oldBlue * deltaB) + oldBlue;
                }
                else
                {
                    storeR = newRed;
                    storeG = newGreen;
                    storeB = newBlue;
                }

                // Only the reported component is written: Red, Green or Blue touch one channel.
                // White, RGB_G and All write all three channels, and gamma is written only for
                // RGB_G and only at the primary level. Any other component value writes nothing.
                switch (component)
                {
                    case LuminanceTypes.Red:
                        myDisplay.SetRed(currentPoint.BitLevel, storeR, false);
                        break;
                    case LuminanceTypes.Green:
                        myDisplay.SetGreen(currentPoint.BitLevel, storeG, false);
                        break;
                    case LuminanceTypes.Blue:
                        myDisplay.SetBlue(currentPoint.BitLevel, storeB, false);
                        break;
                    case LuminanceTypes.White:
                    case LuminanceTypes.RGB_G:
                    case LuminanceTypes.All:
                        myDisplay.SetRGB(currentPoint.BitLevel, storeR, storeG, storeB, false, false);
                        if (component == LuminanceTypes.RGB_G && currentPoint.BitLevel == level)
                        {
                            myDisplay.SetGamma(currentPoint.BitLevel, newGamma, false);
                        }
                        break;
                }
            }

            // Every setter in the loop is called with false, and one DoStandardUpdates call
            // follows once all points have been written.
            myDisplay.DoStandardUpdates();
        }
    }

    /// <summary>
    /// For each LUT point, asks the parent for the desired values at that point's own level and
    /// writes only the changes larger than a third of the point's step size.
    /// </summary>
    class SetUnalignedGrayscaleIOCommand : IDisplayIOCommand
    {
        #region IDisplayIOCommand Members

        public bool IsLongRunning
        {
            get { return false; }
        }

        #endregion

        public int level { get; private set; }

        public bool RedActive { get; set; }
        public bool GreenActive { get; set; }
        public bool BlueActive { get; set; }
        public Boolean WhiteActive { get; set; }
        public Boolean IsVideo { get; private set; }
        public Boolean IsEightBit { get; private set; }
        GrayscaleFull_UnAligned_Cal Parent { get; set; }

        public SetUnalignedGrayscaleIOCommand(Boolean isVideo, Boolean isEightBit, GrayscaleFull_UnAligned_Cal parent)
        {
            this.Parent = parent;
            this.IsVideo = isVideo;
            this.IsEightBit = isEightBit;
        }

        public void Execute(CalDisplay myDisplay)
        {
            var points = new List<GrayscaleLUTPoint>(myDisplay.ActiveGrayscaleLUT.LUT.Values);
            var orderedPoints = from point in points                                
                                orderby point.BitLevel ascending
                                select point;

            foreach (var point in myDisplay.ActiveGrayscaleLUT.LUT.Values)
            {
                // Threshold example: a StepSize of 100/255 ≈ 0.392 gives about 0.131, so a change
                // of 0.1 is skipped and a change of 0.2 is written. UpdateStepSize in GrayscaleLUT
                // sets this step size for virtual LUTs.
                double stepSize = point.RGB_Info.StepSize / 3.0;
                int currentLevel = point.BitLevel;
                double tempR = point.Red;
                double tempG = point.Green;
                double tempB = point.Blue;
                double tempGamma = point.Luma;

                LuminanceTypes activeComponents;
                // The temp values start at the point's current values, so any component that
                // GetChange does not alter has a difference of zero and is never written.
                this.Parent.GetChange(currentLevel, ref tempR, ref tempG, ref tempB, ref tempGamma, out activeComponents);

                switch (activeComponents)
                {
                    case LuminanceTypes.Red:
                        if (Math.Abs(point.Red - tempR) > stepSize)
                        {
                            myDisplay.SetRed(currentLevel, tempR, false);
                        }
                        break;
                    case LuminanceTypes.Green:
                        if (Math.Abs(point.Green - tempG) > stepSize)
                        {
                            myDisplay.SetGreen(currentLevel, tempG, false);
                        }
                        break;
                    case LuminanceTypes.Blue:
                        if (Math.Abs(point.Blue - tempB) > stepSize)
                        {
                            myDisplay.SetBlue(currentLevel, tempB, false);
                        }
                        break;
                    // In the White case only luma is compared, against the gamma value GetChange
                    // returned, and only gamma is written.
                    case LuminanceTypes.White:
                        if (Math.Abs(point.Luma - tempGamma) > stepSize)
                        {
                            myDisplay.SetGamma(currentLevel, tempGamma, false);
                        }
                        break;
                    // If any one channel passes the threshold, all three are written together. The
                    // comparison in the fifth argument evaluates to false in this branch.
                    case LuminanceTypes.All:
                        if (Math.Abs(point.Red - tempR) > stepSize || Math.Abs(point.Green - tempG) > stepSize || Math.Abs(point.Blue - tempB) > stepSize)
                        {
                            myDisplay.SetRGB(currentLevel, tempR, tempG, tempB, (activeComponents == LuminanceTypes.White), false);
                        }
                        break;
                    // RGB_G combines the three-channel check with a separate luma check, so RGB
                    // and gamma can each be written independently of the other.
                    case LuminanceTypes.RGB_G:
                        if (Math.Abs(point.Red - tempR) > stepSize || Math.Abs(point.Green - tempG) > stepSize || Math.Abs(point.Blue - tempB) > stepSize)
                        {
                            myDisplay.SetRGB(currentLevel, tempR, tempG, tempB, (activeComponents == LuminanceTypes.White), false);
                        }
                        if (Math.Abs(point.Luma - tempGamma) > stepSize)
                        {
                            myDisplay.SetGamma(currentLevel, tempGamma, false);
                        }
                        break;
                }
            }

            myDisplay.DoStandardUpdates();
        }
    }

    /// <summary>
    /// Drives the virtual cube flow: it copies interpolated source data into the display's auto-cal
    /// points and then either writes the final 3D LUT or re-interpolates the source cube from the
    /// ramps.
    /// </summary>
    class VirutalSetCubeIOCommand : IDisplayIOCommand
    {
        IVirtualCubeCalibrateCommand CubeSource;
        Boolean FinalizeLut;
        UInt16[] ChromaRamps;
        UInt16[] LuminanceRamps;
        /// <summary>
        /// Passed through to Write_3DLUT_FromAutoCal when finalizing. It is not used otherwise.
        /// </summary>
        Boolean PersistVirtualLUT;
        /// <summary>
        /// When true, SetInterpolatedData is skipped and InterpolateSource_3D_LUT receives false as
        /// its third argument.
        /// </summary>
        bool SwitchingPoints;

        public VirutalSetCubeIOCommand(IVirtualCubeCalibrateCommand cubeSource, 
            Boolean finalizeLut, UInt16[] luminanceRamps, UInt16[] chromaRamps,
            bool switchingPoints, bool persistVirtualLUT)
        {
            this.CubeSource = cubeSource;
            this.FinalizeLut = finalizeLut;
            this.ChromaRamps = chromaRamps;
            this.LuminanceRamps = luminanceRamps;
            this.PersistVirtualLUT = persistVirtualLUT;
            this.SwitchingPoints = switchingPoints;
        }

        #region IDisplayIOCommand Members

        /// <summary>
        /// Only finalizing counts as long-running, since that path writes the whole 3D LUT.
        /// </summary>
        public bool IsLongRunning
        {
            get
            {
                if (this.FinalizeLut)
                {
                    return true;
                }
                return false;
            }
        }

        public void Execute(CalDisplay myDisplay)
        {
            // The source cube's interpolated data is copied into AutoCalPoints before either LUT
            // call, so those calls see it.
            if (!this.SwitchingPoints)
            {
                this.CubeSource.SetInterpolatedData(myDisplay.AutoCalPoints);
            }
            if (this.FinalizeLut)
            {
                // The localized text is handed to the display along with the write.
                myDisplay.Write_3DLUT_FromAutoCal(this.PersistVirtualLUT, Localizer.LOC("CALCULATE_FINAL_CUBE"));
            }
            else
            {
                myDisplay.InterpolateSource_3D_LUT(this.LuminanceRamps, this.ChromaRamps, 
                    !this.SwitchingPoints, Localizer.LOC("RECALCULATING_CUBE"));
            }
        }

        #endregion
    }

    /// <summary>
    /// Writes the interpolated cube into the display's own 3D LUT (the display's grid, whatever the
    /// ramps measured); finalizing commits it.
    /// </summary>
    class HardwareSetCubeIOCommand : IDisplayIOCommand
    {
        /// <summary>
        /// The source that pushes its interpolated data straight into the display's DDC cube
        /// control.
        /// </summary>
        IHardwareCubeCalibrateCommand CubeSource;
        Boolean FinalizeLut;

        public HardwareSetCubeIOCommand(IHardwareCubeCalibrateCommand cubeSource, Boolean finalizeLut, UInt16[] luminanceRamps, UInt16[] chromaRamps)
        {
            this.CubeSource = cubeSource;
            this.FinalizeLut = finalizeLut;
        }

        #region IDisplayIOCommand Members

        public bool IsLongRunning { get { return this.FinalizeLut; } }

        public void Execute(CalDisplay myDisplay)
        {
            // The cast throws InvalidCastException if Cube_LUT is not a CubeLUT_Control_DDC.
            this.CubeSource.SetInterpolatedData((CubeLUT_Control_DDC)myDisplay.Cube_LUT);
            if (this.FinalizeLut)
            {
                // A full update runs only when finalizing. Intermediate writes leave updating to
                // later commands.
                myDisplay.DoFullUpdates(true);
            }
        }

        #endregion
    }

    /// <summary>
    /// Reads the current RGB of the parent's gamut color, lets the parent adjust a copy, and writes
    /// the result back with true as the last argument.
    /// </summary>
    class SetGamutRGB_IOCommand : IDisplayIOCommand
    {
        IGamutRGBSingle parent;

        public bool IsLongRunning { get { return false; } }

        public SetGamutRGB_IOCommand(IGamutRGBSingle parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent", "Parent SetGamutHSL command cannot be null");
            }
            this.parent = parent;
        }

        public void Execute(CalDisplay myDisplay)
        {
            double currentRed, currentGreen, currentBlue;
            myDisplay.GetGamutRGB(this.parent.CommandColor, out currentRed, out currentGreen, out currentBlue);
            double desiredRed = currentRed, desiredGreen = currentGreen, desiredBlue = currentBlue;
            this.parent.GetChange(ref desiredRed, ref desiredGreen, ref desiredBlue);

            bool success = myDisplay.SetGamutRGB(this.parent.CommandColor, desiredRed, desiredGreen, desiredBlue, true);
            // A false return from SetGamutRGB is turned into an exception, so the caller sees the
            // failure.
            if (!success)
            {
                throw new Exception("Display cannot set RGB");
            }
        }
    }

    /// <summary>
    /// Reads the current hue, saturation and luminance of the parent's color, lets the parent
    /// adjust copies, and writes back only the components that changed.
    /// </summary>
    class SetGamutHSL_IOCommand : IDisplayIOCommand
    {
        IGamutHSLSingle parent;

        public bool IsLongRunning { get { return false; } }
       
        public SetGamutHSL_IOCommand(IGamutHSLSingle parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("Parent SetGamutHSL command cannot be null");
            }
            this.parent = parent;
        }

        public void Execute(CalDisplay myDisplay)
        {
            double currentHue, currentSat, currentLum;
            SetCurrentHSL(myDisplay, this.parent.CommandColor, out currentHue, out currentSat, out currentLum);
            double desiredHue = currentHue, desiredSat = currentSat, desiredLum = currentLum;
            this.parent.GetChange(ref desiredHue, ref desiredSat, ref desiredLum);

            // Exact comparison: a component is written only if GetChange changed it at all, and
            // each write passes the display's IsFastUpdate flag.
            if (desiredHue != currentHue)
            {
                myDisplay.SetGamutHue(this.parent.CommandColor, desiredHue, myDisplay.IsFastUpdate);
            }
            if (desiredSat != currentSat)
            {
                myDisplay.SetGamutSaturation(this.parent.CommandColor, desiredSat, myDisplay.IsFastUpdate);
            }
            if (desiredLum != currentLum)
            {
                myDisplay.SetGamutLuminance(this.parent.CommandColor, desiredLum, myDisplay.IsFastUpdate);
            }
            // In fast-update mode the standard updates are skipped here.
            if (!myDisplay.IsFastUpdate)
            {
                myDisplay.DoStandardUpdates();
            }
        }

        /// <summary>
        /// Maps a gamut color to the display's matching hue, saturation and luminance properties. A
        /// color outside the six listed leaves all three at 0, so any non-zero desired value would
        /// then count as a change.
        /// </summary>
        private static void SetCurrentHSL(CalDisplay myDisplay, GamutColor color, out double Hue, out double Saturation, out double Luminance)
        {
            Hue = 0;
            Saturation = 0;
            Luminance = 0;
            switch (color)
            {
                case GamutColor.Red:
                    Hue = myDisplay.RedHue;
                    Saturation = myDisplay.RedSaturation;
                    Luminance = myDisplay.RedLuminance;
                    break;
                case GamutColor.Green:
                    Hue = myDisplay.GreenHue;
                    Saturation = myDisplay.GreenSaturation;
                    Luminance = myDisplay.GreenLuminance;
                    break;
                case GamutColor.Blue:
                    Hue = myDisplay.BlueHue;
                    Saturation = myDisplay.BlueSaturation;
                    Luminance = myDisplay.BlueLuminance;
                    break;
                case GamutColor.Cyan:
                    Hue = myDisplay.CyanHue;
                    Saturation = myDisplay.CyanSaturation;
                    Luminance = myDisplay.CyanLuminance;
                    break;
                case GamutColor.Magenta:
                    Hue = myDisplay.MagentaHue;
                    Saturation = myDisplay.MagentaSaturation;
                    Luminance = myDisplay.MagentaLuminance;
                    break;
                case GamutColor.Yellow:
                    Hue = myDisplay.YellowHue;
                    Saturation = myDisplay.YellowSaturation;
                    Luminance = myDisplay.YellowLuminance;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Runs a full display update and is reported as long-running.
    /// </summary>
    class DoDisplayUpdateCommand : IDisplayIOCommand
    {
        #region IDisplayIOCommand Members

        public bool IsLongRunning { get { return true; } }

        public void Execute(CalDisplay myDisplay)
        {
            myDisplay.DoFullUpdates(true);
        }

        #endregion
    }

    /// <summary>
    /// Resets the display's 1D LUT.
    /// </summary>
    class Reset_1D_LUTCommand : IDisplayIOCommand
    {
        #region IDisplayIOCommand Members

        public bool IsLongRunning { get { return true; } }

        public void Execute(CalDisplay myDisplay)
        {
            myDisplay.Reset_1D_LUT();
        }

        #endregion
    }

    /// <summary>
    /// Sets the 3x3 matrix applied to the patterns shown on the display.
    /// </summary>
    class SetGamutMatrix : IDisplayIOCommand
    {
        /// <summary>
        /// The matrix reference given to the constructor, passed unchanged to the pattern 3D LUT on
        /// Execute.
        /// </summary>
        double[,] Matrix;

        public SetGamutMatrix(double[,] matrix)
        {
            this.Matrix = matrix;
        }

        #region IDisplayIOCommand Members

        public bool IsLongRunning { get { return false; } }

        public void Execute(CalDisplay myDisplay)
        {
            myDisplay.Pattern3DLUT.SetMatrix(this.Matrix);
        }

        #endregion
    }

    /// <summary>
    /// Applies gamut adjustments to a matrix CMS without writing it: the new primary RGB values
    /// are kept by the display and shown through the pattern matrix until the matrix is final.
    /// </summary>
    class SetFullGamutVirtual : IDisplayIOCommand
    {
        readonly ICollection<IGamutSingleCommand> CommandsToExecute;

        public SetFullGamutVirtual(ICollection<IGamutSingleCommand> commandsToExecute)
        {
            this.CommandsToExecute = commandsToExecute;
        }

        public bool IsLongRunning { get { return false; } }

        /// <summary>
        /// Only entries that implement IGamutRGBSingle are applied, because OfType skips the
        /// others. Each color is read, adjusted and stored with false as the last argument. The
        /// pattern matrix is then rebuilt from the updated primaries, so the set RGB values must
        /// come first.
        /// </summary>
        public void Execute(CalDisplay myDisplay)
        {
            foreach (IGamutRGBSingle command in CommandsToExecute.OfType<IGamutRGBSingle>())
            {
                double red, green, blue;
                myDisplay.GetGamutRGB(command.CommandColor, out red, out green, out blue);
                command.GetChange(ref red, ref green, ref blue);
                myDisplay.SetGamutRGB(command.CommandColor, red, green, blue, false);
            }
            myDisplay.Pattern3DLUT.SetMatrix(GetPrimariesMatrix(myDisplay));
        }

        /// <summary>
        /// Column j holds primary j's red, green and blue, as fractions of 100.
        /// </summary>
        private static double[,] GetPrimariesMatrix(CalDisplay myDisplay)
        {
            var matrix = new double[3, 3];
            GamutColor[] primaries = { GamutColor.Red, GamutColor.Green, GamutColor.Blue };
            for (int j = 0; j < 3; j++)
            {
                double red, green, blue;
                myDisplay.GetGamutRGB(primaries[j], out red, out green, out blue);
                // Example: a green primary reading 2, 98, 1 fills column 1 with 0.02, 0.98 and
                // 0.01. A primary at 100, 0, 0 gives the unit column.
                matrix[0, j] = red / 100.0;
                matrix[1, j] = green / 100.0;
                matrix[2, j] = blue / 100.0;
            }
            return matrix;
        }
    }

    /// <summary>
    /// Writes the primaries found virtually to the display's matrix, returns the patterns to
    /// unity and marks the gamut run finalized.
    /// </summary>
    class SetFullGamutFinalizeMatrix : IDisplayIOCommand
    {
        readonly BaseGamutAutoCal parent;

        public SetFullGamutFinalizeMatrix(BaseGamutAutoCal parent)
        {
            this.parent = parent;
        }

        public bool IsLongRunning { get { return false; } }

        public void Execute(CalDisplay myDisplay)
        {
            // Each primary is read and written back unchanged, but with true as the last argument.
            // This applies only to red, green and blue.
            foreach (GamutColor color in new[] { GamutColor.Red, GamutColor.Green, GamutColor.Blue })
            {
                double red, green, blue;
                myDisplay.GetGamutRGB(color, out red, out green, out blue);
                myDisplay.SetGamutRGB(color, red, green, blue, true);
            }
            // The primaries are read before the pattern matrix is reset, and Finalized is set only
            // after both steps succeed without throwing.
            myDisplay.Pattern3DLUT.ResetMatrix();
            parent.Finalized = true;
        }
    }

    /// <summary>
    /// Resets the display's CMS and the pattern matrix together, so both return to their reset
    /// state. It is reported as long-running.
    /// </summary>
    class Reset_CMS_Command : IDisplayIOCommand
    {
        #region IDisplayIOCommand Members

        public bool IsLongRunning { get { return true; } }

        public void Execute(CalDisplay myDisplay)
        {
            myDisplay.ResetCMS();
            myDisplay.Pattern3DLUT.ResetMatrix();
        }

        #endregion
    };

    /// <summary>
    /// Sends a measurement set to the display as one comma-separated string. Grayscale and Gamut
    /// runs choose the send method, and any other run type sends nothing.
    /// </summary>
    class SendDataCommand : IDisplayIOCommand
    {
        #region IDisplayIOCommand Members

        CalDataSet Data;
        RunType CurrentRunType;
        CalGamut CurrentGamut;

        public bool IsLongRunning { get { return false; } }

        public SendDataCommand(CalDataSet data, RunType currentRunType, CalGamut currentGamut)
        {
            this.Data = data;
            this.CurrentRunType = currentRunType;
            this.CurrentGamut = currentGamut;
        }

        public void Execute(CalDisplay myDisplay)
        {
            // The string is built before the switch. For other run types it is empty and goes
            // unused.
            string data = GetDataString(this.CurrentRunType);

            switch (this.CurrentRunType)
            {
                case RunType.GrayScale:
                    myDisplay.SendGrayscaleData(data);
                    break;
                case RunType.Gamut:
                    myDisplay.SendGamutData(data);
                    break;
                default:
                    break;
            }
        }
        

        #endregion

        /// <summary>
        /// Grayscale runs give six fields per measurement: the red, green and blue indexes, then Y
        /// * percent / 100 * that primary's gamut Yn for each channel. For example, Y 50,
        /// Percent_Red 20 and Red.Yn 0.5 give 50 * 0.2 * 0.5 = 5. Gamut runs give four fields: the
        /// RGB triplet, then x, y and Y.
        /// </summary>
        private String GetDataString(RunType currentRunType)
        {
            String strRet = "";
            if (currentRunType == RunType.GrayScale)
            {
                int r, g, b;
                double greenLum, redLum, blueLum;

                foreach (MeasureDataPoint measurement in this.Data.Measurements)
                {
                    r = measurement.RedIndex;
                    g = measurement.GreenIndex;
                    b = measurement.BlueIndex;

                    redLum = measurement.Y * (measurement.Percent_Red / 100.0) * this.CurrentGamut.Red.Yn;
                    greenLum = measurement.Y * (measurement.Percent_Green / 100.0) * this.CurrentGamut.Green.Yn;
                    blueLum = measurement.Y * (measurement.Percent_Blue / 100.0) * this.CurrentGamut.Blue.Yn;

                    // The invariant culture keeps a period as the decimal separator, so numbers
                    // never add stray commas to the list.
                    strRet += String.Format(
                        CultureInfo.InvariantCulture,
                        "{0},{1},{2},{3},{4},{5},",
                        r, g, b,
                        redLum, greenLum, blueLum);
                }
            }
            else if (currentRunType == RunType.Gamut)
            {
                Double x, y, Y;
                foreach(MeasureDataPoint measurement in this.Data.Measurements)
                {
                    x = measurement.x;
                    y = measurement.y;
                    Y = measurement.Y;

                    strRet += String.Format(
                        CultureInfo.InvariantCulture,
                        "{0},{1},{2},{3},",
                        measurement.RGB_Triplet,x,y,Y);
                }
            }

            // Trim offending trailing comma in our CSV
            if (strRet.Length > 1)
            {
                // Every field is written with a trailing comma, so one gamut measurement builds
                // "T,x,y,Y," and ends as "T,x,y,Y". An empty result stays empty.
                strRet = strRet.Remove(strRet.Length - 1);
            }
            return strRet;
        }
    }
}
