using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cal.CalIO;

namespace ClientPlatform
{
    public enum ICC_Version
    {
        V2,
        V4,
        V4_3
    }

    /// <summary>
    /// What a matrix/TRC display profile is built from.
    /// </summary>
    public class ICC_Matrix_Data
    {
        public ICC_Matrix_Data()
        {
            Version = ICC_Version.V4;
            Model = string.Empty;
        }

        /// <summary>
        /// Reads the packed form: 15 little-endian floats (white, black, red, green, blue XYZ),
        /// then the red, green and blue curves as equal runs of little-endian UInt16, then the 72
        /// bytes of the target, gamma, peak and gamma formula it was measured against, which a
        /// matrix/TRC profile does not hold.
        /// </summary>
        public ICC_Matrix_Data(byte[] packed) : this()
        {
            if (packed == null || packed.Length < 60 + 6 + 72 || (packed.Length - 60 - 72) % 6 != 0)
                throw new ArgumentException("Packed colour data has the wrong length", "packed");
            var f = new float[15];
            for (int i = 0; i < 15; i++)
                f[i] = BitConverter.ToSingle(packed, i * 4);
            ICC_Colorants = new ICC_Colorant_Data
            {
                White_X = f[0], White_Y = f[1], White_Z = f[2],
                Black_X = f[3], Black_Y = f[4], Black_Z = f[5],
                Red_X = f[6], Red_Y = f[7], Red_Z = f[8],
                Green_X = f[9], Green_Y = f[10], Green_Z = f[11],
                Blue_X = f[12], Blue_Y = f[13], Blue_Z = f[14],
            };
            int n = (packed.Length - 60 - 72) / 6;
            ICC_Ramps = new ICC_TRC { RedRamp = new ushort[n], GreenRamp = new ushort[n], BlueRamp = new ushort[n] };
            for (int i = 0; i < n; i++)
            {
                ICC_Ramps.RedRamp[i] = BitConverter.ToUInt16(packed, 60 + 2 * i);
                ICC_Ramps.GreenRamp[i] = BitConverter.ToUInt16(packed, 60 + 2 * (n + i));
                ICC_Ramps.BlueRamp[i] = BitConverter.ToUInt16(packed, 60 + 2 * (2 * n + i));
            }
        }

        public ICC_Colorant_Data ICC_Colorants { get; set; }
        public ICC_TRC ICC_Ramps { get; set; }
        public ICC_Version Version { get; set; }
        public string Model { get; set; }
    }

    /// <summary>
    /// A finished ICC profile.
    /// </summary>
    public class ICC_Profile
    {
        private readonly byte[] data;

        public ICC_Profile(byte[] data)
        {
            this.data = data;
        }

        public byte[] GetBytes()
        {
            return (byte[])data.Clone();
        }
    }

    /// <summary>
    /// Builds matrix/TRC display (mntr, RGB to XYZ) ICC profiles, version 2 or 4. Colorants are
    /// adapted from the measured white to the D50 connection space with the Bradford transform.
    /// </summary>
    public static class ICC_Creator
    {
        private static readonly double[] D50 = { 0.9642, 1.0, 0.8249 };

        public static ICC_Matrix_Data Get_sRGB_ICC_Struct(ICC_Version version = ICC_Version.V4)
        {
            var data = new ICC_Matrix_Data
            {
                Version = version,
                Model = "sRGB",
                ICC_Colorants = new ICC_Colorant_Data
                {
                    White_X = 0.9505f, White_Y = 1.0f, White_Z = 1.0890f,
                    Red_X = 0.4124f, Red_Y = 0.2126f, Red_Z = 0.0193f,
                    Green_X = 0.3576f, Green_Y = 0.7152f, Green_Z = 0.1192f,
                    Blue_X = 0.1805f, Blue_Y = 0.0722f, Blue_Z = 0.9505f,
                },
                ICC_Ramps = new ICC_TRC { RedRamp = new ushort[1024], GreenRamp = new ushort[1024], BlueRamp = new ushort[1024] },
            };
            for (int i = 0; i < 1024; i++)
            {
                double v = i / 1023.0;
                double lin = v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
                data.ICC_Ramps.RedRamp[i] = data.ICC_Ramps.GreenRamp[i] = data.ICC_Ramps.BlueRamp[i] = (ushort)Math.Round(lin * ushort.MaxValue);
            }
            return data;
        }

        public static ICC_Profile ICC_FromICC_Data(ICC_Matrix_Data data)
        {
            return ICC_FromICC_Data(data, data.Model);
        }

        public static ICC_Profile ICC_FromICC_Data(ICC_Matrix_Data data, string description)
        {
            bool v4 = data.Version != ICC_Version.V2;
            var c = data.ICC_Colorants;
            double[] white = { c.White_X, c.White_Y, c.White_Z };
            double[,] adapt = Bradford(white, D50);

            var tags = new List<KeyValuePair<string, byte[]>>();
            tags.Add(Tag("desc", v4 ? Mluc(description ?? "") : TextDescription(description ?? "")));
            tags.Add(Tag("cprt", v4 ? Mluc("No copyright") : Text("No copyright")));
            tags.Add(Tag("wtpt", XYZType(v4 ? D50 : white)));
            tags.Add(Tag("bkpt", XYZType(Apply(adapt, new double[] { c.Black_X, c.Black_Y, c.Black_Z }))));
            tags.Add(Tag("rXYZ", XYZType(Apply(adapt, new double[] { c.Red_X, c.Red_Y, c.Red_Z }))));
            tags.Add(Tag("gXYZ", XYZType(Apply(adapt, new double[] { c.Green_X, c.Green_Y, c.Green_Z }))));
            tags.Add(Tag("bXYZ", XYZType(Apply(adapt, new double[] { c.Blue_X, c.Blue_Y, c.Blue_Z }))));
            tags.Add(Tag("rTRC", Curve(data.ICC_Ramps.RedRamp)));
            tags.Add(Tag("gTRC", Curve(data.ICC_Ramps.GreenRamp)));
            tags.Add(Tag("bTRC", Curve(data.ICC_Ramps.BlueRamp)));
            if (v4)
                tags.Add(Tag("chad", Sf32(adapt)));

            // Layout: header, tag table, tag data (each 4-byte aligned).
            int offset = 128 + 4 + 12 * tags.Count;
            var table = new MemoryStream();
            var body = new MemoryStream();
            foreach (var tag in tags)
            {
                table.Write(Ascii(tag.Key), 0, 4);
                table.Write(BE((uint)(offset + body.Length)), 0, 4);
                table.Write(BE((uint)tag.Value.Length), 0, 4);
                body.Write(tag.Value, 0, tag.Value.Length);
                while (body.Length % 4 != 0)
                    body.WriteByte(0);
            }
            int size = offset + (int)body.Length;

            var header = new byte[128];
            Array.Copy(BE((uint)size), 0, header, 0, 4);
            uint version = data.Version == ICC_Version.V2 ? 0x02100000u : data.Version == ICC_Version.V4 ? 0x04200000u : 0x04300000u;
            Array.Copy(BE(version), 0, header, 8, 4);
            Array.Copy(Ascii("mntr"), 0, header, 12, 4);
            Array.Copy(Ascii("RGB "), 0, header, 16, 4);
            Array.Copy(Ascii("XYZ "), 0, header, 20, 4);
            DateTime now = DateTime.UtcNow;
            ushort[] date = { (ushort)now.Year, (ushort)now.Month, (ushort)now.Day, (ushort)now.Hour, (ushort)now.Minute, (ushort)now.Second };
            for (int i = 0; i < 6; i++)
                Array.Copy(BE16(date[i]), 0, header, 24 + 2 * i, 2);
            Array.Copy(Ascii("acsp"), 0, header, 36, 4);
            Array.Copy(BE(S15(D50[0])), 0, header, 68, 4);
            Array.Copy(BE(S15(D50[1])), 0, header, 72, 4);
            Array.Copy(BE(S15(D50[2])), 0, header, 76, 4);

            var all = new MemoryStream();
            all.Write(header, 0, 128);
            all.Write(BE((uint)tags.Count), 0, 4);
            table.WriteTo(all);
            body.WriteTo(all);
            return new ICC_Profile(all.ToArray());
        }

        #region Tag types
        private static KeyValuePair<string, byte[]> Tag(string sig, byte[] data)
        {
            return new KeyValuePair<string, byte[]>(sig, data);
        }

        private static byte[] XYZType(double[] xyz)
        {
            var s = new MemoryStream();
            s.Write(Ascii("XYZ "), 0, 4);
            s.Write(new byte[4], 0, 4);
            foreach (var v in xyz)
                s.Write(BE(S15(v)), 0, 4);
            return s.ToArray();
        }

        private static byte[] Sf32(double[,] m)
        {
            var s = new MemoryStream();
            s.Write(Ascii("sf32"), 0, 4);
            s.Write(new byte[4], 0, 4);
            for (int r = 0; r < 3; r++)
                for (int col = 0; col < 3; col++)
                    s.Write(BE(S15(m[r, col])), 0, 4);
            return s.ToArray();
        }

        private static byte[] Curve(ushort[] ramp)
        {
            var s = new MemoryStream();
            s.Write(Ascii("curv"), 0, 4);
            s.Write(new byte[4], 0, 4);
            s.Write(BE((uint)ramp.Length), 0, 4);
            foreach (var v in ramp)
                s.Write(BE16(v), 0, 2);
            return s.ToArray();
        }

        private static byte[] Text(string text)
        {
            var s = new MemoryStream();
            s.Write(Ascii("text"), 0, 4);
            s.Write(new byte[4], 0, 4);
            var t = Encoding.ASCII.GetBytes(text + "\0");
            s.Write(t, 0, t.Length);
            return s.ToArray();
        }

        private static byte[] TextDescription(string text)
        {
            var s = new MemoryStream();
            s.Write(Ascii("desc"), 0, 4);
            s.Write(new byte[4], 0, 4);
            var t = Encoding.ASCII.GetBytes(text + "\0");
            s.Write(BE((uint)t.Length), 0, 4);
            s.Write(t, 0, t.Length);
            s.Write(new byte[4 + 4 + 2 + 1 + 67], 0, 78); // no Unicode and no ScriptCode description
            return s.ToArray();
        }

        private static byte[] Mluc(string text)
        {
            var s = new MemoryStream();
            s.Write(Ascii("mluc"), 0, 4);
            s.Write(new byte[4], 0, 4);
            s.Write(BE(1u), 0, 4);
            s.Write(BE(12u), 0, 4);
            s.Write(Ascii("enUS"), 0, 4);
            var t = Encoding.BigEndianUnicode.GetBytes(text);
            s.Write(BE((uint)t.Length), 0, 4);
            s.Write(BE(28u), 0, 4);
            s.Write(t, 0, t.Length);
            return s.ToArray();
        }
        #endregion

        #region Numbers
        private static double[,] Bradford(double[] from, double[] to)
        {
            double[,] b = { { 0.8951, 0.2664, -0.1614 }, { -0.7502, 1.7135, 0.0367 }, { 0.0389, -0.0685, 1.0296 } };
            double[,] bi = { { 0.9869929, -0.1470543, 0.1599627 }, { 0.4323053, 0.5183603, 0.0492912 }, { -0.0085287, 0.0400428, 0.9684867 } };
            double[] s = Apply(b, from);
            double[] d = Apply(b, to);
            var scaled = new double[3, 3];
            for (int r = 0; r < 3; r++)
                for (int col = 0; col < 3; col++)
                    scaled[r, col] = b[r, col] * (s[r] == 0 ? 1 : d[r] / s[r]);
            var m = new double[3, 3];
            for (int r = 0; r < 3; r++)
                for (int col = 0; col < 3; col++)
                    for (int k = 0; k < 3; k++)
                        m[r, col] += bi[r, k] * scaled[k, col];
            return m;
        }

        private static double[] Apply(double[,] m, double[] v)
        {
            var r = new double[3];
            for (int i = 0; i < 3; i++)
                r[i] = m[i, 0] * v[0] + m[i, 1] * v[1] + m[i, 2] * v[2];
            return r;
        }

        private static uint S15(double v)
        {
            return unchecked((uint)(int)Math.Round(v * 65536.0));
        }

        private static byte[] BE(uint v)
        {
            return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        private static byte[] BE16(ushort v)
        {
            return new[] { (byte)(v >> 8), (byte)v };
        }

        private static byte[] Ascii(string sig)
        {
            return Encoding.ASCII.GetBytes(sig);
        }
        #endregion
    }
}
