using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// Builds an ICC profile for the display. The IO conductor runs it through
    /// Display_IO_Agent_ICCHelper rather than a read loop, so the command itself reads nothing;
    /// GenerateSplineData turns the measured ramps into the profile's tone curves.
    /// </summary>
    public class CreateICC_Command : ICC_CommandBase
    {
        private const int RampLength = 256;

        public CreateICC_Command(int ver) : base(ver)
        {
            BlockingType = BlockingStatusTypes.ReadBasedMessage;
        }

        public override DisplayCommandTypes DisplayCommandType { get { return DisplayCommandTypes.CreateICC; } }

        internal override RunType RunType { get { return RunType.None; } }

        internal override bool IsInitialized { get { return true; } }

        public override bool Completed { get { return true; } }

        public override bool CompletedSuccessfully { get { return true; } }

        internal override int[] CurrentReadPositions()
        {
            return new int[0];
        }

        internal override IDisplayIOCommand GetCurrentIOCommand()
        {
            return null;
        }

        public override void SetMeasuredState(CalDisplay display)
        {
        }

        public override void BuildStatusMessage(IOptions options)
        {
            StatusMessage = Localizer.LOC("CREATE_ICC");
        }

        /// <summary>
        /// Tone curves from a grey ramp: each reading is turned into linear RGB through the gamut
        /// and scaled so the brightest reading is 1 in every channel.
        /// </summary>
        public static ICC_TRC GenerateSplineData(GrayScaleDataSet data, CalGamut gamut)
        {
            var points = data.Measurements.Where(p => p.Y > 0).OrderBy(p => p.Red_StimulusPercent).ToList();
            var stimulus = points.Select(p => p.Red_StimulusPercent / 100.0).ToList();
            var linear = points.Select(p => gamut.GetRGB(p.XnYnZn)).ToList();
            return new ICC_TRC
            {
                RedRamp = BuildRamp(stimulus, linear.Select(rgb => rgb.LinearRed).ToList()),
                GreenRamp = BuildRamp(stimulus, linear.Select(rgb => rgb.LinearGreen).ToList()),
                BlueRamp = BuildRamp(stimulus, linear.Select(rgb => rgb.LinearBlue).ToList())
            };
        }

        /// <summary>
        /// Tone curves from the red, green and blue luminance ramps, each scaled to its own
        /// brightest reading.
        /// </summary>
        public static ICC_TRC GenerateSplineData(GamutLuminanceRampsDataSet data)
        {
            return new ICC_TRC
            {
                RedRamp = BuildRamp(data.RedMeasurementCollection, p => p.Red_StimulusPercent),
                GreenRamp = BuildRamp(data.GreenMeasurementCollection, p => p.Green_StimulusPercent),
                BlueRamp = BuildRamp(data.BlueMeasurementCollection, p => p.Blue_StimulusPercent)
            };
        }

        private static ushort[] BuildRamp(IEnumerable<MeasureDataPoint> ramp, Func<MeasureDataPoint, double> stimulusPercent)
        {
            var points = ramp.Where(p => p.Y > 0).OrderBy(stimulusPercent).ToList();
            return BuildRamp(points.Select(p => stimulusPercent(p) / 100.0).ToList(), points.Select(p => p.Y).ToList());
        }

        /// <summary>
        /// Interpolates the measured response linearly over RampLength evenly spaced inputs,
        /// from 0 at no stimulus to the last reading, scaled to 0..65535.
        /// </summary>
        private static ushort[] BuildRamp(List<double> stimulus, List<double> response)
        {
            var ramp = new ushort[RampLength];
            if (stimulus.Count == 0)
                return ramp;
            double max = response[response.Count - 1];
            if (max <= 0)
                return ramp;
            var xs = new List<double> { 0 };
            var ys = new List<double> { 0 };
            for (int i = 0; i < stimulus.Count; i++)
            {
                if (stimulus[i] > xs[xs.Count - 1])
                {
                    xs.Add(stimulus[i]);
                    ys.Add(response[i] / max);
                }
            }
            int segment = 1;
            for (int i = 0; i < RampLength; i++)
            {
                double x = i / (double)(RampLength - 1);
                while (segment < xs.Count - 1 && xs[segment] < x)
                    segment++;
                double value;
                if (xs.Count < 2)
                    value = x;
                else if (x >= xs[xs.Count - 1])
                    value = ys[ys.Count - 1];
                else
                {
                    double t = (x - xs[segment - 1]) / (xs[segment] - xs[segment - 1]);
                    value = ys[segment - 1] + t * (ys[segment] - ys[segment - 1]);
                }
                ramp[i] = (ushort)Math.Round(Math.Max(0, Math.Min(1, value)) * 65535);
            }
            return ramp;
        }
    }
}
