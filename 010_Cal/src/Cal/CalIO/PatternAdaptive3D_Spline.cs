using System;

namespace Cal.CalIO
{
    /// <summary>
    /// The virtual LUT applied to the patterns the program shows: a 3x3 matrix on the linear
    /// stimulus, then the 3D LUT in SplineToAccess. Both start as unity.
    /// </summary>
    public class PatternAdaptive3D_Spline : Adaptive3dSpline
    {
        private double[,] matrix = Identity();

        public PatternAdaptive3D_Spline()
        {
            SplineToAccess = this;
        }

        /// <summary>
        /// The spline lookups go through; this one until another is loaded.
        /// </summary>
        public Adaptive3dSpline SplineToAccess { get; set; }

        public bool IsUnity { get { return SplineToAccess.InUnity && IsIdentity(matrix); } }

        public void ResetMatrix()
        {
            matrix = Identity();
        }

        public void SetMatrix(double[,] newMatrix)
        {
            matrix = newMatrix;
        }

        /// <summary>
        /// Empties the LUT and goes back to this spline.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            SplineToAccess = this;
        }

        /// <summary>
        /// Corrects an 8-bit pattern colour in place: matrix first, then the 3D LUT.
        /// </summary>
        public void Interpolate_RGB_8Bit(ref byte red, ref byte green, ref byte blue, bool isVideoLevels)
        {
            double r = Utility.GetPercentActualFromBit(red, true, isVideoLevels);
            double g = Utility.GetPercentActualFromBit(green, true, isVideoLevels);
            double b = Utility.GetPercentActualFromBit(blue, true, isVideoLevels);
            double mr = matrix[0, 0] * r + matrix[0, 1] * g + matrix[0, 2] * b;
            double mg = matrix[1, 0] * r + matrix[1, 1] * g + matrix[1, 2] * b;
            double mb = matrix[2, 0] * r + matrix[2, 1] * g + matrix[2, 2] * b;

            // The LUT is indexed in its own code range, 8 or 10 bit, full range.
            bool lut8Bit = Description.Is8Bit;
            var triplet = SplineToAccess.GetInterpolateTriplet(
                (ushort)Utility.GetBitFromPercent(mr, lut8Bit, false),
                (ushort)Utility.GetBitFromPercent(mg, lut8Bit, false),
                (ushort)Utility.GetBitFromPercent(mb, lut8Bit, false));

            red = (byte)Utility.GetBitFromPercent(triplet.Red, true, isVideoLevels);
            green = (byte)Utility.GetBitFromPercent(triplet.Green, true, isVideoLevels);
            blue = (byte)Utility.GetBitFromPercent(triplet.Blue, true, isVideoLevels);
        }

        private static double[,] Identity()
        {
            return new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
        }

        private static bool IsIdentity(double[,] m)
        {
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (m[i, j] != (i == j ? 1 : 0))
                        return false;
            return true;
        }
    }
}
