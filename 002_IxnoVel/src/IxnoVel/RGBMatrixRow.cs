/*
 * Holds one row of three coefficients of a 3x3 RGB-to-XYZ matrix. The static rec709 array supplies
 * the three rows that Formulas.RGBtoXYZ_ reads: row 0 gives X, row 1 gives Y and row 2 gives Z. In
 * each row, the X, Y and Z properties are the weights applied to the linear red, green and blue
 * inputs.
 */
namespace IxnoVel
{
    /// <summary>
    /// This class holds values for the reference matrixes that are used in RGB -> XYZ
    /// </summary>
    public class RGBMatrixRow
    {
        private double _X;
        private double _Y;
        private double _Z;

        public RGBMatrixRow() { }

        #region Property IO

        public double X
        {
            get
            {
                return _X;
            }
            set
            {
                if (_X != value)
                {
                    _X = value;
                }
            }
        }

        public double Y
        {
            get
            {
                return _Y;
            }
            set
            {
                if (_Y != value)
                {
                    _Y = value;
                }
            }
        }

        public double Z
        {
            get
            {
                return _Z;
            }
            set
            {
                if (_Z != value)
                {
                    _Z = value;
                }
            }
        }

        public double[] csArray
        {
            get
            {
                // Builds a new array on every read, so changing the returned array leaves the row
                // untouched.
                return new double[] { _X, _Y, _Z };
            }
        }

        #endregion

        public void CopyFrom(RGBMatrixRow source)
        {
            // Copies all three coefficients, as CopyXYZ_From does; a null source throws
            // NullReferenceException.
            X = source.X;
            Y = source.Y;
            Z = source.Z;
        }

        public void CopyXYZ_From(RGBMatrixRow source)
        {
            X = source.X;
            Y = source.Y;
            Z = source.Z;
        }

        #region Reference RGB Matrixes
        /// <summary>
        /// These rows are shared objects, so changing a coefficient here changes every later
        /// RGBtoXYZ_ result. The second row sums to 1.0000001, so linear white (1, 1, 1) yields Y
        /// of about 1.
        /// </summary>
        public static RGBMatrixRow[] rec709 = new RGBMatrixRow[] 
        { 
            new RGBMatrixRow() { X = 0.4124564, Y = 0.3575761, Z = 0.1804375 },
            new RGBMatrixRow() { X = 0.2126729, Y = 0.7151522, Z = 0.0721750 },
            new RGBMatrixRow() { X = 0.0193339, Y = 0.1191920, Z = 0.9503041 }
        };
        #endregion
    }
}
