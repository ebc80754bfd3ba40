using System;
using Cal.CalIO;

namespace LansaVex
{
    /// <summary>
    /// One factory reading: the code values shown, the backlight level and the measured xyY.
    /// Stored in 6 bytes: x and y as UInt16 of value * 65535, Y as UInt16 of nits * 50 (so up to
    /// 1310 nits in 0.02 steps), all little-endian.
    /// </summary>
    public class Facotry_xyY_Measurement : IXYZ
    {
        private const double xyScale = 65535.0;
        private const double YScale = 50.0;

        public Facotry_xyY_Measurement()
        {
        }

        public Facotry_xyY_Measurement(byte[] bytes)
        {
            x = BitConverter.ToUInt16(bytes, 0) / xyScale;
            y = BitConverter.ToUInt16(bytes, 2) / xyScale;
            Y = BitConverter.ToUInt16(bytes, 4) / YScale;
        }

        public double x { get; set; }
        public double y { get; set; }
        public double Y { get; set; }

        public double X { get { return y == 0 ? 0 : x * Y / y; } }
        public double Z { get { return y == 0 ? 0 : (1 - x - y) * Y / y; } }

        public byte BacklightLevel { get; set; }

        public ushort RedIndex { get; set; }
        public ushort GreenIndex { get; set; }
        public ushort BlueIndex { get; set; }

        public ulong ColorspaceIndex
        {
            get { return Colorspace.EncodeRGB_Index(RedIndex, GreenIndex, BlueIndex); }
        }

        public void SetRGB(ushort red, ushort green, ushort blue)
        {
            RedIndex = red;
            GreenIndex = green;
            BlueIndex = blue;
        }

        public void SetXYZ(double X, double Y, double Z)
        {
            double sum = X + Y + Z;
            x = sum == 0 ? 0 : X / sum;
            y = sum == 0 ? 0 : Y / sum;
            this.Y = Y;
        }

        public byte[] GetBytes()
        {
            var bytes = new byte[6];
            BitConverter.GetBytes(ToUInt16(x * xyScale)).CopyTo(bytes, 0);
            BitConverter.GetBytes(ToUInt16(y * xyScale)).CopyTo(bytes, 2);
            BitConverter.GetBytes(ToUInt16(Y * YScale)).CopyTo(bytes, 4);
            return bytes;
        }

        public bool Equals(IXYZ other)
        {
            return other != null && other.X == X && other.Y == Y && other.Z == Z;
        }

        private static ushort ToUInt16(double value)
        {
            return (ushort)Math.Round(Math.Max(0, Math.Min(ushort.MaxValue, value)));
        }
    }

    /// <summary>
    /// A factory reading of the AMS sensor.
    /// </summary>
    public class Factory_xyY_IR_Rad_Measurement : Facotry_xyY_Measurement
    {
    }
}
