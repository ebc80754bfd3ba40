/*
 * Iteratively adjusts one gamut color's hue, saturation and luminance controls, one channel at a
 * time, toward a target L*a*b* point. The constructor turns the target xy and Yn into L*, C* and
 * h* relative to the option white point. Each cycle, DoSetMeasuredState moves on to the next
 * channel once the current one goes inactive, then records the measured value against the display
 * setting. GetChange computes the next setting for the current channel. The command completes once
 * all three channels are inactive. GetTargetXYZ swaps measured components into the target for
 * channels that cannot move further.
 */
using CalAppPlatform;
using System;

namespace Cal.CalIO
{
    /// <summary>
    /// Similar to SetGamutAdjustments, but adjusts the HSL group instead of luminance, saturation, hue individually.
    /// </summary>
    public class SetGamutCrosstalkHSL : DisplayStepCommand, IGamutHSLSingle
    {

        #region Private Fields


        readonly CalAppPlatform.GamutColor adjustmentColor;
        readonly double target_Yn;
        readonly double target_L;
        readonly double target_a;
        readonly double target_b;
        /// <summary>
        /// Target hue angle and chroma come from LabCH at construction and are what GetChange
        /// compares measured values against.
        /// </summary>
        readonly double target_H;
        readonly double target_S;
        readonly double whiteX;
        /// <summary>
        /// Fixed at 1.0, so target and measured Lab values are computed relative to a white of unit
        /// luminance.
        /// </summary>
        readonly double whiteY = 1.0;
        readonly double whiteZ;

        readonly Cal.CalIO.CMS_HSL_Description HSL_Controls;

        readonly HSL_ChannelControl hueChannel;
        readonly HSL_ChannelControl saturationChannel;
        readonly HSL_ChannelControl luminanceChannel;

        /// <summary>
        /// Set on the first GetChange when hue and saturation had to be reset to their defaults. It
        /// makes the next GetChange run the saturation check once those defaults are in effect.
        /// </summary>
        bool CheckSaturation;
        bool HasEnoughSat;
        readonly bool IsPrimary;

        /// <summary>
        /// Starts as luminance. SwitchChannels then rotates it Luminance, Hue, Saturation, and back
        /// to Luminance.
        /// </summary>
        HSL_ChannelControl currentChannel;

        /// <summary>
        /// True only until the first GetChange, which either confirms hue and saturation are at
        /// their defaults or resets them.
        /// </summary>
        bool ResetSaturationHue = true;
        #endregion
        #region Constructors

        public SetGamutCrosstalkHSL(MeasureDataPoint dataPoint, RunType gamutRunType, CMS_ControlNode controlNode, Cal.CalIO.CMS_HSL_Description hslControls, double target_x, double target_y, double target_Yn, IOptionsForIO optionInfo, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log)
            : base(dataPoint, optionInfo, deltaE_Threshold, deltaE_Formula, log)
        {
            this.SafteyValve = 200;

            this.HSL_Controls = hslControls;
            GamutRunType = gamutRunType;
            // The channels are built after adjustmentColor is assigned, so they receive
            // controlNode.Color.
            this.adjustmentColor = controlNode.Color;
            hueChannel = new HSL_ChannelControl(HSL_Channels.Hue, this.adjustmentColor, hslControls.Hue);
            saturationChannel = new HSL_ChannelControl(HSL_Channels.Saturation, this.adjustmentColor, hslControls.Sat);
            luminanceChannel = new HSL_ChannelControl(HSL_Channels.Luminance, this.adjustmentColor, hslControls.Lum);

            this.hueChannel.SetHardwareSupport(controlNode.HueEnabled);
            this.saturationChannel.SetHardwareSupport(controlNode.SaturationEnabled);
            this.luminanceChannel.SetHardwareSupport(controlNode.LuminanceEnabled);

            // Luminance is adjusted first. Hue and saturation are reached only through
            // SwitchChannels.
            this.currentChannel = this.luminanceChannel;

            this.PointLog.AddChannel(this.hueChannel);
            this.PointLog.AddChannel(this.saturationChannel);
            this.PointLog.AddChannel(this.luminanceChannel);

            this.adjustmentColor = controlNode.Color;

            this.IsPrimary = (this.adjustmentColor == CalAppPlatform.GamutColor.Red ||
                this.adjustmentColor == CalAppPlatform.GamutColor.Green ||
                this.adjustmentColor == CalAppPlatform.GamutColor.Blue);


            // Derives the white point's X and Z from the option white chromaticity at Y = 1.0.
            // LabCH uses that white to normalize both the target and each measurement.
            Formulas.XZ(optionInfo.GamutCoordinates.White.x, optionInfo.GamutCoordinates.White.y, this.whiteY, out this.whiteX, out this.whiteZ);

            this.target_Yn = target_Yn;
            double preferred_Y_2_X;
            double preferred_Y_2_Z;

            // Luminance was targeted
            Formulas.XZ(target_x, target_y, target_Yn, out preferred_Y_2_X, out preferred_Y_2_Z);

            Formulas.LabCH(preferred_Y_2_X, target_Yn, preferred_Y_2_Z, this.whiteX, whiteY, whiteZ, out this.target_L, out this.target_a, out this.target_b, out this.target_S, out this.target_H);

            string color = CalAppPlatform.Localizer.LOC(this.adjustmentColor.ToString());
            base.StatusMessage = string.Format(CalAppPlatform.Localizer.LOC("AUTOCAL_GAMUT_POINT"), color);
        }




        #endregion

        public void SetPointDescription(string description)
        {
            string color = CalAppPlatform.Localizer.LOC(this.adjustmentColor.ToString());
            base.StatusMessage = string.Format(CalAppPlatform.Localizer.LOC("AUTOCAL_GAMUT_POINT"), color);
            base.StatusMessage = base.StatusMessage + ", " + description;
        }

        #region IGamutHSLSingle Members

        public CMS_CommandType CommandControlType { get { return CMS_CommandType.HSL; } }

        /// <summary>
        /// Generally OR'ed with base.DoCheckHitConditions
        /// </summary>
        /// <param name="successfully"></param>
        /// <returns></returns>
        protected override bool DoCheckLocalHitConditions(out bool successfully)
        {
            // completed and successfully are independent: every channel can report success while
            // one is still active, which still leaves the command incomplete.
            bool completed = !this.luminanceChannel.Active && !this.saturationChannel.Active && !this.hueChannel.Active;
            successfully = this.luminanceChannel.Successful && this.saturationChannel.Successful && this.hueChannel.Successful;
            return completed;
        }

        protected override void WriteCompletedLogMessage(int loopNum, string completedReason)
        {
            const string log = "\n{0} HSL Gamut Point - {6}, Successful: {1}, Loops: {2}\n{3}\n{4}\n{5}\n";
            string logMessage = string.Format(log, this.adjustmentColor.ToString(), base.CompletedSuccessfully, loopNum, this.luminanceChannel.CurrentStatusMessage(),
                this.saturationChannel.CurrentStatusMessage(), this.hueChannel.CurrentStatusMessage(), completedReason);

            AppLogger.LogMessage(LoggingCategory.AutoCalibration, logMessage);
        }

        protected override void DoSetMeasuredState(CalDisplay display)
        {
            // Reads the display's current node for this color, so the step records the setting
            // that was actually in effect for the measurement.
            var colorNode = GamutCommandsHelper.GetCurrentNode(display.CMS, this.adjustmentColor);

            // Switching happens before recording, so the new measurement is logged against the
            // channel now being adjusted.
            if (!this.currentChannel.Active)
            {
                SwitchChannels();
            }

            switch (this.currentChannel.HSL_Type)
            {
                case HSL_Channels.Hue:
                    SetLastData(this.hueChannel, colorNode.Hue);
                    break;
                case HSL_Channels.Saturation:
                    SetLastData(this.saturationChannel, colorNode.Saturation);
                    break;
                case HSL_Channels.Luminance:
                    SetLastData(this.luminanceChannel, colorNode.Luminance);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("currentChannel.HSL_Type", "HSL channel must be of type Hue, Saturation, or Luminance");
            }

        }

        private void SetLastData(HSL_ChannelControl currentChannel, double DisplayVal)
        {
            // if the last measurement was crap, we don't really know what the really s, h, or L was, it was only an approximation based on wrong data, but if that doesn't affect our 
            // future adjustments after this run we may be ok.

            double x, z;
            // Uses the measured chromaticity with target_Yn, not the measured Yn, so corr_S and
            // corr_H are computed exactly as the targets were.
            Formulas.XZ(this.DataPoint.x, this.DataPoint.y, this.target_Yn, out x, out z);

            double L, a, b, corr_S, corr_H;
            Formulas.LabCH(x, this.target_Yn, z, this.whiteX, 1, this.whiteZ, out L, out a, out b, out corr_S, out corr_H);

            switch (currentChannel.HSL_Type)
            {
                case HSL_Channels.Hue:
                    this.hueChannel.AddStep(new ScaleStep(DisplayVal, corr_H, this.target_H));
                    break;

                case HSL_Channels.Saturation:
                    this.saturationChannel.AddStep(new ScaleStep(DisplayVal, corr_S, this.target_S));
                    break;

                case HSL_Channels.Luminance:
                    // Luminance steps compare measured Yn with target_Yn directly, without the Lab
                    // conversion.
                    this.luminanceChannel.AddStep(new ScaleStep(DisplayVal, this.DataPoint.Yn, this.target_Yn));
                    break;
                default:
                    break;
            }
        }



        private void SwitchChannels()
        {
            // Marks both the channel being left and the new one with SetPredicted(true), then
            // clears measurement history, so steps from the previous channel don't feed the new
            // one.
            switch (this.currentChannel.HSL_Type)
            {
                case HSL_Channels.Hue:
                    this.currentChannel = this.saturationChannel;
                    this.hueChannel.SetPredicted(true);
                    break;
                case HSL_Channels.Saturation:
                    this.currentChannel = this.luminanceChannel;
                    this.saturationChannel.SetPredicted(true);
                    break;
                case HSL_Channels.Luminance:
                    this.currentChannel = this.hueChannel;
                    this.luminanceChannel.SetPredicted(true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("currentChannel.HSL_Type", "HSL channel must be of type Hue, Saturation, or Luminance");
            }

            this.currentChannel.SetPredicted(true);

            this.ResetMeasurementHistory(false);
        }


        /// <summary>
        /// Set the value to be adjusted in this cycle.
        /// </summary>
        /// <param name="currentHue"></param>
        /// <param name="currentSaturation"></param>
        /// <param name="currentLuminance"></param>
        public void GetChange(ref double currentHue, ref double currentSaturation, ref double currentLuminance)
        {
            double x;
            double z;

            // Recomputes the measured chroma and hue the same way SetLastData does, at target_Yn
            // against the unit white.
            Formulas.XZ(this.DataPoint.x, this.DataPoint.y, this.target_Yn, out x, out z);

            double L, a, b, corr_S, corr_H;
            Formulas.LabCH(x, this.target_Yn, z, this.whiteX, 1, this.whiteZ, out L, out a, out b, out corr_S, out corr_H);

            // Runs the saturation check deferred from the previous call, now that hue and
            // saturation have been reset to defaults.
            if (this.CheckSaturation)
            {
                SetSaturationAdjustment(corr_S);
            }

            double currentY = this.DataPoint.Yn;
            bool continueUpdate = true;
            if (this.ResetSaturationHue)
            {
                // If both controls are already at their defaults, saturation can be judged on this
                // measurement. Otherwise they are set to defaults, the check is deferred, and no
                // hue or saturation change is made this cycle.
                if (currentHue == this.hueChannel.Channel_LUT_Info.Default && currentSaturation == this.saturationChannel.Channel_LUT_Info.Default)
                {
                    SetSaturationAdjustment(corr_S);
                }
                else
                {
                    currentHue = this.hueChannel.Channel_LUT_Info.Default;
                    currentSaturation = this.saturationChannel.Channel_LUT_Info.Default;
                    this.CheckSaturation = true;
                    continueUpdate = false;
                }
                this.ResetSaturationHue = false;
            }

            // Hue and saturation are only changed when they are the current channel. Luminance
            // adjusts even when continueUpdate is false.
            if (continueUpdate)
            {
                if (this.currentChannel == this.hueChannel)
                {
                    double change = CalcChange(corr_H, this.target_H, this.hueChannel.Channel_LUT_Info.LinearScalar);
                    currentHue = FindNextValue(change, currentHue, this.hueChannel);
                }

                if (this.currentChannel == this.saturationChannel)
                {
                    double change = CalcChange(corr_S, this.target_S, this.saturationChannel.Channel_LUT_Info.LinearScalar);
                    currentSaturation = FindNextValue(change, currentSaturation, this.saturationChannel);
                }
            }

            if (this.currentChannel == this.luminanceChannel)
            {
                double change = GetBasicLuminanceChange(this.target_Yn, currentY, this.luminanceChannel);
                currentLuminance = FindNextValue(change, currentLuminance, this.luminanceChannel);
            }
        }

        private void SetSaturationAdjustment(double measure_Corrected_Lab_C)
        {
            // Measured chroma below target_S, with MaxSatAtDefault set, means saturation at its
            // default is already too low. The saturation channel is then marked maxed out, and for
            // red, green or blue the hue channel is frozen too.
            this.HasEnoughSat = measure_Corrected_Lab_C >= this.target_S;
            // Cleared here so the check runs at most once per deferral.
            this.CheckSaturation = false;
            if (!this.HasEnoughSat && this.HSL_Controls.MaxSatAtDefault)
            {
                if (this.IsPrimary)
                {
                    // max the hue so it doesn't affect the other primaries, when maximizing saturation
                    this.hueChannel.SetFrozen();
                }
                this.saturationChannel.SetMaxedOut();
            }
        }

        /// <summary>
        /// Scales the difference between the target and the current value by the channel's linear factor.
        /// </summary>
        /// <param name="currentVal"></param>
        /// <param name="target"></param>
        /// <param name="linearFactor"></param>
        /// <returns></returns>
        static double CalcChange(double currentVal, double target, double linearFactor)
        {
            // Positive when the current value is below target. Example: current 50, target 55,
            // factor 2 gives a change of 10.
            return (target - currentVal) * (linearFactor);
        }

        /// <summary>
        /// Given the amount of Y defecit or superfluous a measured amount is, determine how to adjust the luminance setting for the next
        /// step.
        /// </summary>
        /// <param name="targetY"></param>
        /// <param name="currentY"></param>
        /// <param name="currentChannel"></param>
        /// <returns></returns>
        double GetBasicLuminanceChange(double targetY, double currentY, ChannelControls currentChannel)
        {
            // Passes 1 as the scale argument to the base GetBasicChange, with the target and
            // measured Yn.
            double basicChange = GetBasicChange(1d, targetY, currentY, currentChannel);
            return basicChange;
        }


        protected override IXnYnZn GetTargetXYZ()
        {
            // Starts from the data point's stored target components. Any channel that is maxed
            // out, bottomed out or lacks hardware support has its component replaced by the
            // measured one.
            double L = this.DataPoint.Target_L;
            double a = this.DataPoint.Target_a;
            double b = this.DataPoint.Target_b;
            double c = this.DataPoint.Target_Lab_C;
            double h = this.DataPoint.Target_Lab_H;

            bool retarget = false;

            if (this.luminanceChannel.CurrentMode == ChannelChangeMethod.MaxedOut
                || this.luminanceChannel.CurrentMode == ChannelChangeMethod.BottomedOut
                || !this.luminanceChannel.IsHardwareSupported)
            {
                L = this.DataPoint.L;
                retarget = true;
            }

            if (this.saturationChannel.CurrentMode == ChannelChangeMethod.MaxedOut
                || this.saturationChannel.CurrentMode == ChannelChangeMethod.BottomedOut
                || !this.saturationChannel.IsHardwareSupported)
            {
                c = this.DataPoint.Lab_C;
                retarget = true;
            }

            if (this.hueChannel.CurrentMode == ChannelChangeMethod.MaxedOut
                || this.hueChannel.CurrentMode == ChannelChangeMethod.BottomedOut
                || !this.hueChannel.IsHardwareSupported)
            {
                h = this.DataPoint.Lab_H;
                retarget = true;
            }

            // With no substitution, the original target Xn, Yn and Zn are returned unchanged.
            var target = new XnYnZn(DataPoint.Target_Xn, DataPoint.Target_Yn, DataPoint.Target_Zn);
            if (retarget) // Reset the target coordinates so measured L*,C*,h* is used instead of the originals.
            {
                // Rebuilds a* and b* from the possibly substituted chroma and hue before
                // converting back against the option white. Example: if saturation is maxed at
                // measured C* 40 against a target of 45, the target keeps its L* and h* but uses
                // C* 40.
                Formulas.CH_to_coords(c, h, out a, out b);
                var newLab = new Lab_CH(L, a, b);
                target = Formulas.Lab_To_XnYnZn(newLab, this.Options.GamutCoordinates.White);
                if (this.PointLog.CurrentLoop != null)
                {
                    this.PointLog.CurrentLoop.WriteMessageLine(String.Format("Retargeted dE for Xn {0}, Yn {1}, Zn{2}",
                        target.Xn.ToString("0.###"), target.Yn.ToString("0.###"), target.Zn.ToString("0.###")));
                }
            }
            return target;

        }

        #endregion

        private enum HSL_Step
        {
            /// <summary>
            /// set to go first
            /// </summary>
            Luminance = 0,
            /// <summary>
            /// then this one
            /// </summary>
            Sat = 1,
            /// <summary>
            /// and lastly the hue
            /// </summary>
            Hue = 2
        }

        #region IGamutSingleCommand Members

        public CalAppPlatform.GamutColor CommandColor { get { return this.adjustmentColor; } }

        #endregion

        /// <summary>
        /// Set once in the constructor from the caller's run type.
        /// </summary>
        public RunType GamutRunType { get; private set; }
    }
}
