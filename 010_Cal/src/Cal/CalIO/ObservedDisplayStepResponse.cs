/*
 * Maps a signal level to a threshold by linear interpolation over a fixed table running from 0 to
 * 1.08, halves the result when not 8-bit, and returns a fixed small value at zero.
 */
using MathNet.Numerics.Interpolation;

namespace Cal.CalIO
{
	internal static class ObservedDisplayStepResponse
	{
		public const double AlmostZeroThreshold = 0.000001;

		/// <summary>
		/// Built once when the class is first used.
		/// </summary>
		public static readonly LinearSpline ThresholdResponse = GetTestThreshold();

        public static double GetThreshold(double percentageLevel, bool is8Bit)
        {
            // Example: level 0.3 lies between 0.25 and 0.35, both 0.01, so the result is 0.01 for
            // 8-bit and 0.005 otherwise; levels at or below AlmostZeroThreshold return 0.0005.
            if (percentageLevel > AlmostZeroThreshold)
            {
                var NITS = ThresholdResponse.Interpolate(percentageLevel);
                return is8Bit ? NITS : (NITS / 2);
            }

            return 0.0005;
        }

        static LinearSpline GetTestThreshold()
        {
            double[] percents = new double[]{ 0, 0.02, 0.05,
                    0.1, 0.15, 0.25,
                    0.35, 0.5, 0.65,
                    0.8, 0.95, 1.0,
                    1.08};

            double[] thresholds = new double[]{ 0.05, 0.05, 0.03,
                    0.025, 0.015, 0.01,
                    0.01, 0.0085, 0.0066,
                    0.0055, 0.005, 0.0045,
                    0.004};

            // Both arrays must be the same length, pairing each level with the threshold at the
            // same position.
            return LinearSpline.Interpolate(percents, thresholds);
            
        }
}
}
