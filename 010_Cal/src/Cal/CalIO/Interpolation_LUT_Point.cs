/*
 * Represents a LUT lattice point with red, green and blue index coordinates that can be
 * fractional, its output values, and a packed lutspace index that Colorspace encodes or decodes.
 * Some constructors take the packed index and decode it into three integer coordinates. The others
 * take coordinates and encode them. The double constructor rounds the coordinates to the nearest
 * integer, with ties to even, before encoding, so the packed index names the nearest lattice node
 * while the double coordinates keep the exact position. UpdateValues can replace the output values
 * later, but the indices cannot change. Equality compares coordinates within a tolerance and
 * values exactly.
 */
using System;
using System.Globalization;

namespace Cal.CalIO
{
    public class Interpolation_LUT_Point : I3D_LUT_Point
    {
        /// <summary>
        /// Only the five-argument constructor sets this; every other constructor leaves it false.
        /// </summary>
        private bool _CalibratedData = false;

        public ulong LutspaceIndex { get; private set; }

        /// <summary>
        /// Rounds half to even, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public ushort RedIndex { get { return (ushort)Math.Round(RedIndexDouble, MidpointRounding.ToEven); } }

        public ushort GreenIndex { get { return (ushort)Math.Round(GreenIndexDouble, MidpointRounding.ToEven); } }

        public ushort BlueIndex { get { return (ushort)Math.Round(BlueIndexDouble, MidpointRounding.ToEven); } }

        public double RedIndexDouble { get; private set; }

        public double GreenIndexDouble { get; private set; }

        public double BlueIndexDouble { get; private set; }

        public double RedValue { get { return this.Values.Red; } }

        public double GreenValue { get { return this.Values.Green; } }

        public double BlueValue { get { return this.Values.Blue; } }

        public RGB_Lut_Triplet Values { get; private set; }

        public bool CalibratedData => _CalibratedData;

        public Interpolation_LUT_Point(ulong lutspaceIndex, RGB_Lut_Triplet vals)
        {
            // Unpacks the lattice index so the coordinate properties agree with LutspaceIndex.
            Colorspace.DecodeIndexRGB(lutspaceIndex, out ushort r, out ushort g, out ushort b);
            this.RedIndexDouble = r;
            this.GreenIndexDouble = g;
            this.BlueIndexDouble = b;
            this.Values = vals;
            this.LutspaceIndex = lutspaceIndex;
        }

        public Interpolation_LUT_Point(ushort redIndex, ushort greenIndex, ushort blueIndex, RGB_Lut_Triplet vals)
        {
            this.RedIndexDouble = redIndex;
            this.GreenIndexDouble = greenIndex;
            this.BlueIndexDouble = blueIndex;
            this.Values = vals;
            this.LutspaceIndex = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);
        }

        public Interpolation_LUT_Point(ushort redIndex, ushort greenIndex, ushort blueIndex, RGB_Lut_Triplet vals, bool calibratedData)
        {
            this._CalibratedData = calibratedData;
            this.RedIndexDouble = redIndex;
            this.GreenIndexDouble = greenIndex;
            this.BlueIndexDouble = blueIndex;
            this.Values = vals;
            this.LutspaceIndex = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);
        }

        public Interpolation_LUT_Point(double redIndex, double greenIndex, double blueIndex, RGB_Lut_Triplet vals)
        {
            this.RedIndexDouble = redIndex;
            this.GreenIndexDouble = greenIndex;
            this.BlueIndexDouble = blueIndex;
            this.Values = vals;
            // Encodes the rounded coordinates, e.g. 4.6, 4.5 and 4.4 become 5, 4 and 4, while the
            // double properties keep the fractional values.
            this.LutspaceIndex = Colorspace.EncodeRGB_Index(this.RedIndex, this.GreenIndex, this.BlueIndex);
        }

        /// <summary>
        /// Only the output values change; the coordinates and LutspaceIndex stay the same, so ==
        /// against a point that matched before may now fail.
        /// </summary>
        public void UpdateValues(RGB_Lut_Triplet vals)
        {
            Values = vals;
        }

        public static bool operator ==(Interpolation_LUT_Point lhObj, Interpolation_LUT_Point rhObj)
        {
            // The static object.Equals returns true when both arguments are null and false when
            // only one is.
            if (lhObj is null || rhObj is null)
            {
                return Equals(lhObj, rhObj);
            }

            // Added a double math check incase of double vs float compares
            if (Math.Abs(lhObj.RedIndexDouble - rhObj.RedIndexDouble) < 0.00000000001 &&
                Math.Abs(lhObj.GreenIndexDouble - rhObj.GreenIndexDouble) < 0.00000000001 &&
                Math.Abs(lhObj.BlueIndexDouble - rhObj.BlueIndexDouble) < 0.00000000001 &&
                lhObj.RedValue == rhObj.RedValue && lhObj.GreenValue == rhObj.GreenValue && lhObj.BlueValue == rhObj.BlueValue)
            {
                // The coordinates must match within 1e-11, while the values must be exactly equal.
                // LutspaceIndex and CalibratedData are not compared.
                return true;
            }
            return false;
        }

        public static bool operator !=(Interpolation_LUT_Point lhObj, Interpolation_LUT_Point rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The as cast turns a non-point argument into null, and the null branch of == then
            // returns false because this is not null.
            return (this == (obj as Interpolation_LUT_Point));
        }

        public override string ToString()
        {
            // Shows the coordinates to at most four decimals and the values to exactly two.
            return String.Format(CultureInfo.InvariantCulture, "Index {0}, {1}, {2}  Values {3}, {4}, {5}",
                RedIndexDouble.ToString("0.####"),
                GreenIndexDouble.ToString("0.####"),
                BlueIndexDouble.ToString("0.####"),
                RedValue.ToString("0.00"),
                GreenValue.ToString("0.00"),
                BlueValue.ToString("0.00"));
        }
    }
}
