/*
 * Drives one CMS color node's hue, saturation and luminance until the measured color matches a
 * target given as chromaticity x, y and relative luminance Yn. The constructor converts the target
 * and the reference white into Lab with chroma and hue. Each measurement is converted the same way
 * and recorded as a ScaleStep on the three HSL channel controls. GetChange then computes the next
 * hue, saturation and luminance settings, and on its first call may first reset hue and saturation
 * to their defaults. GetTargetXYZ relaxes the target for channels that can no longer move, and the
 * point ends once none of the three channels is active.
 */
using System;
using CalAppPlatform;
using MathNet.Numerics;

namespace Cal.CalIO
{
    public class SetGamutHSL : DisplayStepCommand, IGamutHSLSingle
    {
        #region private members

        enum HSL_Step { Luminance, Sat, Hue };
        private GamutColor adjustmentColor;
        /// <summary>
        /// Target relative luminance. It is also the Y used when converting measured chromaticities
        /// to Lab, see SetLastData.
        /// </summary>
        private double target_Yn;
        private double target_L;
        private double target_a;
        private double target_b;
        /// <summary>
        /// Target hue and chroma from LabCH; target_S holds the chroma value that the measured Lab
        /// C is compared with.
        /// </summary>
        private double target_H;
        private double target_S;

        /// <summary>
        /// True until the first GetChange call, which either accepts the hue and saturation
        /// defaults or resets to them.
        /// </summary>
        private bool ResetSaturationHue = true;

        private double whiteX;
        /// <summary>
        /// The reference white is built with Y fixed at 1, so white X and Z come from the
        /// configured white x, y at unit luminance.
        /// </summary>
        private double whiteY = 1;
        private double whiteZ;

        private CMS_HSL_Description HSL_Controls;

        private HSL_ChannelControl hueChannel;
        private HSL_ChannelControl saturationChannel;
        private HSL_ChannelControl luminanceChannel;

        /// <summary>
        /// Set when GetChange resets hue and saturation, so the next call tests saturation against
        /// the target before stepping.
        /// </summary>
        private bool CheckSaturation;
        /// <summary>
        /// True when the measured chroma reached the target chroma at the last saturation check.
        /// </summary>
        private bool HasEnoughSat;
        private bool IsPrimary;
        #endregion

        #region constructor
        public SetGamutHSL(MeasureDataPoint dataPoint, RunType gamutRunType, CMS_ControlNode controlNode, CMS_HSL_Description hslControls, double target_x, double target_y, double target_Yn, IOptionsForIO optionInfo, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log)
            : base(dataPoint, optionInfo, deltaE_Threshold, deltaE_Formula, log)
        {
            HSL_Controls = hslControls;
            GamutRunType = gamutRunType;

            // The channel controls are built after adjustmentColor is assigned, so they receive
            // the node's color.
            this.adjustmentColor = controlNode.Color;
            this.hueChannel = new HSL_ChannelControl(HSL_Channels.Hue, adjustmentColor, hslControls.Hue);
            this.saturationChannel = new HSL_ChannelControl(HSL_Channels.Saturation, adjustmentColor, hslControls.Sat);
            this.luminanceChannel = new HSL_ChannelControl(HSL_Channels.Luminance, adjustmentColor, hslControls.Lum);

            // Each channel is told whether the node supports it; GetTargetXYZ treats an
            // unsupported channel like one stuck at a limit.
            this.hueChannel.SetHardwareSupport(controlNode.HueEnabled);
            this.saturationChannel.SetHardwareSupport(controlNode.SaturationEnabled);
            this.luminanceChannel.SetHardwareSupport(controlNode.LuminanceEnabled);

            this.PointLog.AddChannel(this.hueChannel);
            this.PointLog.AddChannel(this.saturationChannel);
            this.PointLog.AddChannel(this.luminanceChannel);

            this.adjustmentColor = controlNode.Color;
            // Only the three primaries count; for these, too little saturation also freezes hue in
            // SetSaturationAdjustment.
            IsPrimary = adjustmentColor == GamutColor.PrimaryBlue || adjustmentColor == GamutColor.PrimaryGreen || adjustmentColor == GamutColor.PrimaryRed;

            Formulas.XZ(optionInfo.GamutCoordinates.White.x, optionInfo.GamutCoordinates.White.y, whiteY,
                out this.whiteX, out this.whiteZ);

            this.target_Yn = target_Yn;
            double targetX;
            double targetZ;
            // The target x, y and Yn become XYZ and then Lab, chroma and hue against the white,
            // giving the targets every step is compared with.
            Formulas.XZ(target_x, target_y, target_Yn, out targetX, out targetZ);

            Formulas.LabCH(targetX, target_Yn, targetZ, this.whiteX, this.whiteY, this.whiteZ,
                out this.target_L, out this.target_a, out this.target_b, out this.target_S, out this.target_H);

            string description = Localizer.LOC(this.adjustmentColor.ToString());
            this.StatusMessage = string.Format(Localizer.LOC("AUTOCAL_GAMUT_POINT"), description);
        }
        #endregion

        #region public members
        public void SetPointDescription(string description)
        {
            // The text is rebuilt from the color name on each call before the description is
            // appended, so repeated calls do not stack descriptions.
            string tempDescription = Localizer.LOC(this.adjustmentColor.ToString());
            this.StatusMessage = string.Format(Localizer.LOC("AUTOCAL_GAMUT_POINT"), tempDescription);
            this.StatusMessage = this.StatusMessage + ", " + description;
        }

        public CMS_CommandType CommandControlType
        {
            get { return CMS_CommandType.HSL; }
        }

        public RunType GamutRunType { get; private set; }

        public GamutColor CommandColor
        {
            get { return this.adjustmentColor; }
        }
        #endregion

        #region private methods
        protected override bool DoCheckLocalHitConditions(out bool successfully)
        {
            // Hit needs all three channels inactive; success needs all three successful.
            bool hit = !luminanceChannel.Active && !saturationChannel.Active && !hueChannel.Active;

            successfully = luminanceChannel.Successful && saturationChannel.Successful && hueChannel.Successful;
            return hit;
        }

        protected override void WriteCompletedLogMessage(int loopNum, string completedReason)
        {
            string commandLog = string.Format("\n{0} HSL Gamut Point - {6}, Successful: {1}, Loops: {2}\n{3}\n{4}\n{5}\n",
                this.adjustmentColor.ToString(),
                this.CompletedSuccessfully.ToString(),
                loopNum,
                this.luminanceChannel.CurrentStatusMessage(),
                this.saturationChannel.CurrentStatusMessage(),
                this.hueChannel.CurrentStatusMessage(),
                completedReason);
            AppLogger.LogMessage(LoggingCategory.Error, commandLog);
        }

        protected override void DoSetMeasuredState(CalDisplay display)
        {
            // Looks up this color's node in the display's CMS and records its hue, saturation and
            // luminance settings against the latest measurement.
            CMS_ControlNode currentNode = GamutCommandsHelper.GetCurrentNode(display.CMS, this.adjustmentColor);
            this.SetLastData(this.hueChannel, currentNode.Hue);
            this.SetLastData(this.saturationChannel, currentNode.Saturation);
            this.SetLastData(this.luminanceChannel, currentNode.Luminance);
        }

        private void SetLastData(HSL_ChannelControl currentChannel, double DisplayVal)
        {
            double Meas_L, Meas_a, Meas_b, Meas_C, Meas_H, X, Z;
            // The measured x, y is converted with the target Yn rather than the measured one, so
            // chroma and hue are computed at the target luminance. Luminance itself is compared
            // directly in Yn.
            Formulas.XZ(this.DataPoint.x, this.DataPoint.y, this.target_Yn, out X, out Z);
            Formulas.LabCH(X, this.target_Yn, Z, this.whiteX, this.whiteY, this.whiteZ,
            out Meas_L, out Meas_a, out Meas_b, out Meas_C, out Meas_H);

            switch (currentChannel.HSL_Type)
            {
                case HSL_Channels.Hue:
                    this.hueChannel.AddStep(new ScaleStep(DisplayVal, Meas_H, target_H));
                    break;
                case HSL_Channels.Saturation:
                    this.saturationChannel.AddStep(new ScaleStep(DisplayVal, Meas_C, target_S));
                    break;
                case HSL_Channels.Luminance:
                    this.luminanceChannel.AddStep(new ScaleStep(DisplayVal, DataPoint.Yn, target_Yn));
                    break;
                default: break;
            }
        }

        public void GetChange(ref double currentHue, ref double currentSaturation, ref double currentLuminance)
        {
            double Meas_L, Meas_a, Meas_b, Meas_C, Meas_H, X, Z;
            Formulas.XZ(this.DataPoint.x, this.DataPoint.y, this.target_Yn, out X, out Z);
            Formulas.LabCH(X, this.target_Yn, Z, this.whiteX, this.whiteY, this.whiteZ,
            out Meas_L, out Meas_a, out Meas_b, out Meas_C, out Meas_H);

            // Pending check from the reset in the previous call. It decides now, from a
            // measurement taken at the default settings, whether saturation can reach the target.
            if (CheckSaturation)
            {
                SetSaturationAdjustment(Meas_C);
            }

            double Meas_Yn = DataPoint.Yn;

            bool calculateHueAndSaturation = true;
            if (ResetSaturationHue)
            {
                // Exact equality with the channel defaults; any difference takes the reset branch.
                if (currentHue == hueChannel.Channel_LUT_Info.Default && currentSaturation == saturationChannel.Channel_LUT_Info.Default)
                {
                    SetSaturationAdjustment(Meas_C);
                }
                else
                {
                    currentHue = hueChannel.Channel_LUT_Info.Default;
                    currentSaturation = saturationChannel.Channel_LUT_Info.Default;
                    // Just reset the current hue and saturation, and do nothing this loop.  This prevents us from getting very strange data points for monitors that use
                    //  pre-measurements to start the calibration, and then start with a different value/color mode in the control node.  Which aside from needing a reset,
                    //  screws up the whole color adjustment.
                    CheckSaturation = true;
                    // Hue and saturation are not stepped in this loop; luminance still is.
                    calculateHueAndSaturation = false;

                }
                ResetSaturationHue = false;
            }
            if (calculateHueAndSaturation)
            {
                // The hue and chroma changes are target minus measured, times each channel's
                // LinearScalar. Example: target chroma 60, measured 55 and a scalar of 2 give a
                // change of 10 for FindNextValue.
                double chgHue = CalcChange(Meas_H, this.target_H, this.hueChannel.Channel_LUT_Info.LinearScalar);
                currentHue = FindNextValue(chgHue, currentHue, this.hueChannel);

                double chgSaturation = CalcChange(Meas_C, this.target_S, this.saturationChannel.Channel_LUT_Info.LinearScalar);
                currentSaturation = FindNextValue(chgSaturation, currentSaturation, this.saturationChannel);
            }

            // Luminance uses GetBasicChange with a factor of 1 on target and measured Yn.
            double luminanceDelta = GetBasicLuminanceChange(this.target_Yn, Meas_Yn, this.luminanceChannel);
            currentLuminance = FindNextValue(luminanceDelta, currentLuminance, this.luminanceChannel);
        }

        private void SetSaturationAdjustment(double measure_Corrected_Lab_C)
        {
            // Runs once per check because CheckSaturation is cleared. If the measured chroma is
            // below target and the hardware's maximum saturation is its default, saturation is
            // marked maxed out, and for primaries hue is frozen as well.
            this.HasEnoughSat = measure_Corrected_Lab_C >= this.target_S;
            this.CheckSaturation = false;

            if (!HasEnoughSat && this.HSL_Controls.MaxSatAtDefault)
            {
                if (IsPrimary) {
                    this.hueChannel.SetFrozen();
                }
                this.saturationChannel.SetMaxedOut();
            }
        }

        private static double CalcChange(double currentVal, double target, double linearFactor)
        {
            return (target - currentVal) * linearFactor;
        }

        private double GetBasicLuminanceChange(double targetY, double currentY, ChannelControls currentChannel)
        {
            return GetBasicChange(1, targetY, currentY, currentChannel);
        }
        #endregion

        /// <summary>
        /// Return the target Xn, Yn, Zn.
        /// </summary>
        /// <returns>The target, retargeted for the channels that can't be adjusted further.</returns>
        protected override IXnYnZn GetTargetXYZ()
        {
            // Starts from the data point's full target. Each channel that is maxed out, bottomed
            // out or unsupported has its component replaced by the measured one, so dE is judged
            // only on what can still change.
            double L = this.DataPoint.Target_L;
            double a = this.DataPoint.Target_a;
            double b = this.DataPoint.Target_b;

            double C = this.DataPoint.Target_Lab_C;
            double H = this.DataPoint.Target_Lab_H;

            bool retarget = false;
            // Example: with saturation maxed out, C becomes the measured Lab_C while L and H stay
            // at target, and a and b are rebuilt from that C and the target H.
            if (this.luminanceChannel.CurrentMode.Equals(ChannelChangeMethod.MaxedOut) ||
                this.luminanceChannel.CurrentMode.Equals(ChannelChangeMethod.BottomedOut) ||
                !this.luminanceChannel.IsHardwareSupported)
            {
                L = this.DataPoint.L;
                retarget = true;
            }
            if (this.saturationChannel.CurrentMode.Equals(ChannelChangeMethod.MaxedOut) ||
                this.saturationChannel.CurrentMode.Equals(ChannelChangeMethod.BottomedOut) ||
                !this.saturationChannel.IsHardwareSupported)
            {
                C = this.DataPoint.Lab_C;
                retarget = true;
            }
            if (this.hueChannel.CurrentMode.Equals(ChannelChangeMethod.MaxedOut) ||
                this.hueChannel.CurrentMode.Equals(ChannelChangeMethod.BottomedOut) ||
                !this.hueChannel.IsHardwareSupported)
            {
                H = this.DataPoint.Lab_H;
                retarget = true;
            }

            // If no channel is retargeted, the data point's target Xn, Yn, Zn is returned
            // unchanged.
            XnYnZn returnXYZ = new XnYnZn(this.DataPoint.Target_Xn, this.DataPoint.Target_Yn, this.DataPoint.Target_Zn);
            if (retarget)
            {
                //Because we've adjusted C, convert it back to a and b
                Formulas.CH_to_coords(C, H, out a, out b);
                returnXYZ = Formulas.Lab_To_XnYnZn(new Lab_CH(L, a, b), Options.GamutCoordinates.White);
                // The retarget is logged only when a current loop exists.
                if (PointLog.CurrentLoop != null)
                {
                    PointLog.CurrentLoop.WriteMessageLine(string.Format("Retargeted dE for Xn {0}, Yn {1}, Zn{2}", 
                        returnXYZ.Xn.ToString("0.###"),
                        returnXYZ.Yn.ToString("0.###"),
                        returnXYZ.Zn.ToString("0.###")));
                }
            }
            return returnXYZ;
        }
    }
}
