/*
 * Adjusts one gray cube node so its measured white lands on the gamut white at a given luminance,
 * using three channel controls that all aim at the same scaled target. Readings are divided by
 * targetY times 1.2 and converted to linear RGB through the gamut coordinates, and each channel
 * steers its component toward 1/1.2, so a reading at exactly targetY sits on the step target.
 * DoSetMeasuredState takes the current channel values from the cube LUT rather than the display,
 * records one step per channel and captures the first error value once. GetChange then derives the
 * next value for each channel. The command stops when all channels are inactive and succeeds only
 * if all three succeed.
 */
using CalAppPlatform;
using System;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// SetLimitedWhiteCubeCommand
    /// Attempts to change the gamna values of the calibration display to get the point to be on target
    /// </summary>
    internal class SetLimitedWhiteCube : DisplayStepCommand, ICubeNodeCommand
    {

        /// <summary>
        /// Set to -1 by the constructor; nothing in this class changes it.
        /// </summary>
        public int DLC_Generation { get; set; }
        public ICubeNodeCommand DLC_Parent { get; set; }

        /// <summary>
        /// Headroom factor: the normalizer is targetY times this value, and the step target is its
        /// reciprocal.
        /// </summary>
        protected readonly static double adjustmentPercent = 1.2;

        /// <summary>
        /// About 0.8333; the shared target for every adjusted linear component.
        /// </summary>
        protected readonly static double adjusted_Target_Yn = 1 / (adjustmentPercent);

        protected RGB_ChannelControl redControls;
        protected RGB_ChannelControl greenControls;
        protected RGB_ChannelControl blueControls;

        /// <summary>
        /// Cube level of the node, taken from the green index; because the point is gray, all three
        /// coordinates use this same level.
        /// </summary>
        protected readonly ushort level;
        /// <summary>
        /// Equal to targetY times 1.2; it divides X, Y and Z before the RGB conversion in
        /// CalculateAdjustedMeasureValues. For example, targetY 200 gives 240.
        /// </summary>
        protected readonly double adjustment_Y_Normalizer;
        private readonly double Target_X;
        private readonly double Target_Y;
        private readonly double Target_Z;
        /// <summary>
        /// Source of the node's current channel values, read by DoSetMeasuredState; the constructor
        /// rejects null.
        /// </summary>
        private CubeLUT_Control CubeSourceControls;

        /// <summary>
        /// NaN until the first DoSetMeasuredState, then the first value from GetErrorThreshold;
        /// exposed as InitialDe.
        /// </summary>
        private double _InitialDe = double.NaN;

        public SetLimitedWhiteCube(MeasureDataPoint dataPoint, IAutomatiableControlDescription lutInfo, double targetY, IOptionsForIO optionInfo, CubeLUT_Control cubeSourceControls, double deltaE_Threshold, DeltaEFormulas deltaE_Formula, AutoCalLog log)
            : base(dataPoint, optionInfo, deltaE_Threshold, deltaE_Formula, log)
        {
            this.DLC_Generation = -1;

            // Non-gray points throw before any state is set.
            if (!dataPoint.IsGray) { throw new ArgumentOutOfRangeException("dataPoint", "Cannot do a white limiter on a point that is not gray"); }

            if (cubeSourceControls == null) { throw new ArgumentNullException("cubeSourceControls"); }
            this.CubeSourceControls = cubeSourceControls;

            this.Target_Y = targetY;
            this.adjustment_Y_Normalizer = Target_Y * adjustmentPercent;

            WhitePointTarget wp = optionInfo.GamutCoordinates.White;
            this.Target_X = wp.Xn * Target_Y;
            this.Target_Z = wp.Zn * Target_Y;


            this.redControls = new RGB_ChannelControl(LuminanceTypes.Red, GamutColor.X, (int)dataPoint.RedIndex, dataPoint.Red_StimulusPercent, lutInfo);
            this.greenControls = new RGB_ChannelControl(LuminanceTypes.Green, GamutColor.X, (int)dataPoint.GreenIndex, dataPoint.Green_StimulusPercent, lutInfo);
            this.blueControls = new RGB_ChannelControl(LuminanceTypes.Blue, GamutColor.X, (int)dataPoint.BlueIndex, dataPoint.Blue_StimulusPercent, lutInfo);


            //Do not measure if one channel is out of range
            //just make it a nan if it out of range.
            //NaNs just get filtered out
            this.redControls.ErrForLargerThanTarget = null;
            this.greenControls.ErrForLargerThanTarget = null;
            this.blueControls.ErrForLargerThanTarget = null;
            
            this.PointLog.AddChannel(this.redControls);
            this.PointLog.AddChannel(this.greenControls);
            this.PointLog.AddChannel(this.blueControls);

            //since all the channels are the same for a white correction
            //we'll take it from the light channel, although it is the same in all channels
            this.level = dataPoint.GreenIndex;
            // The node is identified by its level in all three coordinates.
            this.CubeDatasetIndex = CubeCollection.PackTo32Bit(this.level, this.level, this.level);

            //if Cube polation is not being used,
            //monkey around with the commands
            if (lutInfo.StepNative != lutInfo.StepSize)
            {
                // Runs only when lutInfo's native step differs from its step size.
                this.SetInterlockedToSplit();
            }
        }

        /// <summary>
        /// Normalizes by targetY alone, not by the 1.2 normalizer, so a reading at targetY gives Yn
        /// 1 to compare with the gamut white from GetTargetXYZ; for example, Y 150 with targetY 150
        /// gives Yn 1.
        /// </summary>
        protected override IXnYnZn GetMeasuredXYZ()
        {
            double Xn = this.DataPoint.X / this.Target_Y;
            double Yn = this.DataPoint.Y / this.Target_Y;
            double Zn = this.DataPoint.Z / this.Target_Y;

            return new XnYnZn(Xn, Yn, Zn);
        }

        protected override IXnYnZn GetTargetXYZ()
        {
            return this.Options.GamutCoordinates.White;
        }


        public int CubeDatasetIndex
        {
            get;
            private set;
        }

        public int Level
        {
            get
            {
                return this.level;
            }
        }

        public double InitialDe
        {
            get
            {
                return this._InitialDe;
            }
        }

        protected override void DoSetMeasuredState(CalDisplay display)
        {
            // The current channel values come from the cube LUT point at ColorspaceIndex; the
            // display parameter is not used.
            CubeLUT_Point currentState = CubeSourceControls.GetBy8BitIndex(this.ColorspaceIndex);
            this.SetLastData(this.redControls, currentState.Red);
            this.SetLastData(this.greenControls, currentState.Green);
            this.SetLastData(this.blueControls, currentState.Blue);

            // Only the first call records the initial error; later calls find a number and skip
            // this block.
            if (double.IsNaN(this._InitialDe))
            {
                double Y;
                double lum;
                this.GetErrorThreshold(out Y, out lum);

                this._InitialDe = Y;
            }
        }

        /// <summary>
        /// Adds a ScaleStep pairing the channel's current value with its adjusted measured
        /// component and the shared 1/1.2 target; all three components are computed on each call
        /// and one is picked.
        /// </summary>
        protected virtual void SetLastData(RGB_ChannelControl channel, double displayVal)
        {
            double adjustedRed;
            double adjustedGreen;
            double adjustedBlue;

            this.CalculateAdjustedMeasureValues(this.DataPoint, out adjustedRed, out adjustedGreen, out adjustedBlue);
            switch (channel.ChannelLuminanceType)
            {
                case LuminanceTypes.Red:
                    channel.AddStep(new ScaleStep(displayVal, adjustedRed, adjusted_Target_Yn));
                    break;
                case LuminanceTypes.Green:
                    channel.AddStep(new ScaleStep(displayVal, adjustedGreen, adjusted_Target_Yn));
                    break;
                case LuminanceTypes.Blue:
                    channel.AddStep(new ScaleStep(displayVal, adjustedBlue, adjusted_Target_Yn));
                    break;
            }
        }

        protected void CalculateAdjustedMeasureValues(MeasureDataPoint measurement, out double adjustedRed, out double adjustedGreen, out double adjustedBlue)
        {
            // Example: X, Y and Z of 96, 100 and 108 with targetY 100 are each divided by 120
            // before the gamut conversion, giving Yn of about 0.833, which equals the step target.
            double Xn = measurement.X / adjustment_Y_Normalizer;
            double Yn = measurement.Y / adjustment_Y_Normalizer;
            double Zn = measurement.Z / adjustment_Y_Normalizer;

            Formulas.XYZtoRGB_(Xn, Yn, Zn, this.Options.GamutCoordinates, out adjustedRed, out adjustedGreen, out adjustedBlue);
        }

        public void GetChange(ref double currentR, ref double currentG, ref double currentB)
        {
            // Updates red, green and then blue, each written back through its ref parameter.
            currentR = GetChannelChange(LuminanceTypes.Red, currentR);
            currentG = GetChannelChange(LuminanceTypes.Green, currentG);
            currentB = GetChannelChange(LuminanceTypes.Blue, currentB);
        }

        protected double GetChannelChange(LuminanceTypes channelType, double currentLutVal)
        {
            RGB_ChannelControl channel = null;
            double measurement = 0;

            double adjustedRed;
            double adjustedGreen;
            double adjustedBlue;

            this.CalculateAdjustedMeasureValues(this.DataPoint, out adjustedRed, out adjustedGreen, out adjustedBlue);
            switch (channelType)
            {
                case LuminanceTypes.Red:
                    channel = this.redControls;
                    measurement = adjustedRed;
                    break;
                case LuminanceTypes.Green:
                    channel = this.greenControls;
                    measurement = adjustedGreen;
                    break;
                case LuminanceTypes.Blue:
                    channel = this.blueControls;
                    measurement = adjustedBlue;
                    break;
            }

            // Uses a stimulus percent of 1 with the 1/1.2 target and the channel's adjusted
            // measurement; FindNextValue then applies the result to the current LUT value.
            double newValChange = GetBasicChange(1, adjusted_Target_Yn, measurement, channel);
            return this.FindNextValue(newValChange, currentLutVal, channel);
        }

        /// <summary>
        /// Stopping needs all three channels inactive, while success needs all three Successful, so
        /// a stopped command can still be unsuccessful.
        /// </summary>
        protected override bool DoCheckLocalHitConditions(out bool successfully)
        {
            //Only allow 1 channel to get worse, and stop only when every channel is done
            bool stop = !this.redControls.Active && !this.blueControls.Active && !this.greenControls.Active;
            successfully = this.redControls.Successful && this.greenControls.Successful && this.blueControls.Successful;

            return stop;
        }


        protected override void WriteCompletedLogMessage(int loopNum, string completedReason)
        {

            // The entry is labelled with the cube level instead of a name, and {6}, the completion
            // reason, follows it.
            string TempStr = string.Format("\n{0} limit white point {6}, Successful: {1}, Loops: {2}\n{3}\n{4}\n{5}\n",
                    this.level,
                    this.CompletedSuccessfully.ToString(),
                    loopNum,
                    this.redControls.CurrentStatusMessage(),
                    this.greenControls.CurrentStatusMessage(),
                    this.blueControls.CurrentStatusMessage(),
                    completedReason);
            AppLogger.LogMessage(LoggingCategory.Cal, TempStr);
        }
    }
}
