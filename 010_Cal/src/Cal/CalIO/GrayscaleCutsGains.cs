using System;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Two-point white balance with the display's RGB cut and gain controls: the cut point (low
    /// level) is balanced with the cuts, the gains point (high level) with the gains, until both
    /// are within the threshold of their targets or the loop limit is reached.
    /// </summary>
    public class GrayscaleCutsGains : DisplayCommand, I_CutsAndGains_Adjust
    {
        private const double GammaForAdjustment = 2.2;

        private readonly MeasureDataPoint cutPoint;
        private readonly MeasureDataPoint gainsPoint;
        private readonly DisplayHardwareResponse hwResponse;
        private readonly IOptionsForIO options;
        private readonly double deltaE_Threshold;
        private readonly DeltaEFormulas deltaE_Formula;
        private readonly RunType runType;
        private int loopCount;
        private bool completed;
        private bool completedSuccessfully;

        public GrayscaleCutsGains(MeasureDataPoint cutPoint, MeasureDataPoint gainsPoint, DisplayHardwareResponse hwResponse, IOptionsForIO options,
            double deltaE_Threshold, DeltaEFormulas deltaE_Formula, RunType runType)
        {
            this.cutPoint = cutPoint;
            this.gainsPoint = gainsPoint;
            this.hwResponse = hwResponse;
            this.options = options;
            this.deltaE_Threshold = deltaE_Threshold;
            this.deltaE_Formula = deltaE_Formula;
            this.runType = runType;
            ReadsWhite = true;
        }

        public override DisplayCommandTypes DisplayCommandType => DisplayCommandTypes.CutsAndGains;

        internal override RunType RunType => runType;

        /// <summary>
        /// Both points are read once before the first change.
        /// </summary>
        internal override bool IsInitialized => loopCount > 0;

        public override bool Completed => completed;

        public override bool CompletedSuccessfully => completedSuccessfully;

        internal override int[] CurrentReadPositions()
        {
            return new[] { cutPoint.PatternIndex, gainsPoint.PatternIndex };
        }

        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            return new SetDDC_CutsAndGains(this);
        }

        public override void SetMeasuredState(CalDisplay display)
        {
            loopCount++;
            double cutDe, gainsDe;
            bool cutHit = ErrorControl.Evaluate(cutPoint.XnYnZn, cutPoint.Target_XnYnZn, options.GamutCoordinates.White, deltaE_Threshold, deltaE_Formula, cutPoint.GetMaxY(), out cutDe);
            bool gainsHit = ErrorControl.Evaluate(gainsPoint.XnYnZn, gainsPoint.Target_XnYnZn, options.GamutCoordinates.White, deltaE_Threshold, deltaE_Formula, gainsPoint.GetMaxY(), out gainsDe);
            StatusMessage = string.Format("{0}: {1:0.00}, {2}: {3:0.00}", Localizer.LOC("Cut"), cutDe, Localizer.LOC("Gain"), gainsDe);
            AppLogger.LogMessage(LoggingCategory.Calibration, "Cuts and gains loop " + loopCount + " - " + StatusMessage);
            if ((cutHit && gainsHit) || loopCount >= BaseCalibrationElement.DefaultSafteyValve)
            {
                completed = true;
                completedSuccessfully = cutHit && gainsHit;
            }
        }

        /// <summary>
        /// Each channel's light is set against the others by its share of the measured over target
        /// linear RGB: a gain scales the signal, so it moves by that share to the power 1/2.2; a cut
        /// offsets the signal, so it moves by the signal change at the cut point's level.
        /// </summary>
        public void GetChange(ref double redHighVal, ref double greenHighVal, ref double blueHighVal,
                              ref double redLowVal, ref double greenLowVal, ref double blueLowVal)
        {
            double[] gains = SignalScale(gainsPoint);
            redHighVal *= gains[0];
            greenHighVal *= gains[1];
            blueHighVal *= gains[2];

            double[] cuts = SignalScale(cutPoint);
            double level = cutPoint.RedIndex / (double)Utility.GetMaxBit(options.Is8Bit);
            redLowVal += (cuts[0] - 1) * level * ControlRange(CalDisplay.RedCutKey);
            greenLowVal += (cuts[1] - 1) * level * ControlRange(CalDisplay.GreenCutKey);
            blueLowVal += (cuts[2] - 1) * level * ControlRange(CalDisplay.BlueCutKey);
        }

        private static double[] SignalScale(MeasureDataPoint point)
        {
            double[] share =
            {
                point.Linear_Red / point.Target_Linear_Red,
                point.Linear_Green / point.Target_Linear_Green,
                point.Linear_Blue / point.Target_Linear_Blue
            };
            double mean = (share[0] + share[1] + share[2]) / 3;
            double[] result = new double[3];
            for (int i = 0; i < 3; i++)
            {
                result[i] = share[i] > 0 && mean > 0 ? Math.Pow(mean / share[i], 1 / GammaForAdjustment) : 1;
            }
            return result;
        }

        private double ControlRange(string key)
        {
            RangedDisplayControl control;
            if (hwResponse.Display.AvailableControls.ContainsKey(key) && (control = hwResponse.Display.AvailableControls[key] as RangedDisplayControl) != null)
            {
                return control.Max - control.Min;
            }
            return 0;
        }
    }
}
