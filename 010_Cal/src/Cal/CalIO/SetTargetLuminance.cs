/*
 * Drives one luminance control toward a target Y by measuring, recording and choosing the next
 * control value. Each reading reads the control back from the display, notes the measured Y when
 * the control sits at its minimum or maximum, and adds a step to the channel. FindNext first asks
 * for the minimum, then the maximum, and after both are seen estimates a linear slope between them
 * to pick the next value. The step is done once the channel stops being active.
 */
using CalAppPlatform;
using MathNet.Numerics;
using System;
using System.Linq;

namespace Cal.CalIO
{
    public class SetTargetLuminance : DisplayStepCommand
    {
        private LuminanceChannelControl luminanceChannel;
        private readonly string luminanceKey;
        private readonly double targetY;
        private bool setMin;
        private double minY;
        private bool setMax;
        private double maxY;

        /// <summary>
        /// The base gets a delta E threshold of 0 and the dE94_L formula, and the channel is added
        /// to PointLog.
        /// </summary>
        public SetTargetLuminance(MeasureDataPoint dataPoint, string luminanceKey, double targetY, 
            IAutomatiableControlDescription controlDescription, IOptionsForIO options, AutoCalLog log)
            : base(dataPoint, options, 0, DeltaEFormulas.dE94_L, log)
        {
            this.validateReading = false;
            this.luminanceKey = luminanceKey;
            this.targetY = targetY;
            luminanceChannel = new LuminanceChannelControl(controlDescription);
            PointLog.AddChannel(luminanceChannel);
        }

        protected override IXnYnZn GetMeasuredXYZ()
        {
            // Normalises by the target, so Y=90 with targetY=100 gives Y=0.9 and a reading on
            // target gives 1.
            return new XnYnZn(DataPoint.X / targetY, DataPoint.Y / targetY, DataPoint.Z / targetY);
        }

        protected override bool DoCheckLocalHitConditions(out bool successfully)
        {
            // The return value is true once the channel is no longer active; success is reported
            // separately through the out value.
            bool active = !luminanceChannel.Active;
            successfully = luminanceChannel.Successful;
            return active;
        }

        protected override void WriteCompletedLogMessage(int loopNum, string completedReason)
        {
            string text = string.Format("\nLuminance set - {3}, Successful: {0}, Loops: {1}\n{2}", 
                CompletedSuccessfully.ToString(), loopNum, luminanceChannel.CurrentStatusMessage(), completedReason);
            AppLogger.LogMessage(LoggingCategory.Calibration, text);
        }

        protected override void DoSetMeasuredState(CalDisplay display)
        {
            double value = display.GetControlValue(luminanceKey);
            // AlmostEqual absorbs floating-point error in the value read back. With else-if, a
            // value matching both Min and Max only sets the minimum.
            if (Precision.AlmostEqual(value, luminanceChannel.Min))
            {
                setMin = true;
                minY = DataPoint.Y;
            }
            else if (Precision.AlmostEqual(value, luminanceChannel.Max))
            {
                setMax = true;
                maxY = DataPoint.Y;
            }

            luminanceChannel.AddStep(new ScaleStep(value, DataPoint.Y, targetY));
        }

        public double FindNext()
        {
            if (!setMin)
            {
                return luminanceChannel.Min;
            }
            if (!setMax)
            {
                return luminanceChannel.Max;
            }

            double slope = (maxY - minY) / (luminanceChannel.Max - luminanceChannel.Min);
            // The result is a change scaled by the slope and snapped to the LUT step size.
            // Example: minY 50, maxY 250, range 0–100 gives slope 2; target 120, Y 100 gives 10;
            // step size 4 gives 2.5, which Math.Round rounds to even, 2, so 8.
            double value = ((int)Math.Round((targetY - DataPoint.Y) / slope / luminanceChannel.Channel_LUT_Info.StepSize) * luminanceChannel.Channel_LUT_Info.StepSize);
            double prevValue = luminanceChannel.Steps.Last().DisplayValue;
            return FindNextValue(value, prevValue, luminanceChannel);
        }
    }
}
