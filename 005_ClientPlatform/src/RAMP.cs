using System;
using System.Runtime.InteropServices;

namespace ClientPlatform
{
    /// <summary>
    /// A 1D gamma ramp of 16-bit red, green and blue curves.
    /// </summary>
    public interface IRamp
    {
        UInt16[] Red { get; set; }
        UInt16[] Green { get; set; }
        UInt16[] Blue { get; set; }
    }

    /// <summary>
    /// 256-entry gamma ramp laid out like the Windows GDI gamma ramp, so it can be passed by ref to
    /// Get/SetDeviceGammaRamp.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RAMP : IRamp
    {
        public const int Size = 256;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Size)]
        private UInt16[] _Red;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Size)]
        private UInt16[] _Green;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Size)]
        private UInt16[] _Blue;

        public UInt16[] Red { get { return _Red; } set { _Red = value; } }
        public UInt16[] Green { get { return _Green; } set { _Green = value; } }
        public UInt16[] Blue { get { return _Blue; } set { _Blue = value; } }

        /// <summary>
        /// Identity ramp: entry i is i * 257, so 0 maps to 0 and 255 to 65535.
        /// </summary>
        public static RAMP GetDefaultRamp()
        {
            var ramp = new RAMP { Red = new UInt16[Size], Green = new UInt16[Size], Blue = new UInt16[Size] };
            for (int i = 0; i < Size; i++)
            {
                ramp.Red[i] = ramp.Green[i] = ramp.Blue[i] = (UInt16)(i * 257);
            }
            return ramp;
        }

        /// <summary>
        /// True when any channel does not start at 0 (a raised black), which the driver regamma
        /// cannot carry.
        /// </summary>
        public bool HasOffset()
        {
            return Red[0] != 0 || Green[0] != 0 || Blue[0] != 0;
        }

        /// <summary>
        /// Makes every channel non-decreasing (an entry below its predecessor is raised to it).
        /// With keepBlack the first entry is forced to 0 so the curve keeps an absolute black.
        /// </summary>
        public void LegalizeRamps(bool keepBlack)
        {
            foreach (var channel in new[] { Red, Green, Blue })
            {
                if (keepBlack)
                    channel[0] = 0;
                for (int i = 1; i < channel.Length; i++)
                {
                    if (channel[i] < channel[i - 1])
                        channel[i] = channel[i - 1];
                }
            }
        }

        /// <summary>
        /// Reshapes one segment of each channel with a power curve that keeps the segment's end
        /// values: below level (0..level) when upper is false, above it (level..last) when true.
        /// </summary>
        public void AddRampSegmentsPower(double power, int level, bool upper)
        {
            int start = upper ? level : 0;
            int end = upper ? Red.Length - 1 : level;
            foreach (var channel in new[] { Red, Green, Blue })
            {
                double from = channel[start];
                double to = channel[end];
                for (int i = start + 1; i < end; i++)
                {
                    double t = (i - start) / (double)(end - start);
                    channel[i] = (UInt16)Math.Round(from + (to - from) * Math.Pow(t, power));
                }
            }
        }

        /// <summary>
        /// Replaces the entries between startLevel and endLevel of each channel by a straight line
        /// between their end values. With fromBlack the line starts at 0 instead of the ramp's
        /// value at startLevel.
        /// </summary>
        public void AddRampSegmentsLinear(int startLevel, int endLevel, bool fromBlack)
        {
            foreach (var channel in new[] { Red, Green, Blue })
            {
                double from = fromBlack ? 0 : channel[startLevel];
                double to = channel[endLevel];
                for (int i = startLevel; i < endLevel; i++)
                {
                    double t = (i - startLevel) / (double)(endLevel - startLevel);
                    channel[i] = (UInt16)Math.Round(from + (to - from) * t);
                }
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RAMP))
                return false;
            var other = (RAMP)obj;
            return Same(Red, other.Red) && Same(Green, other.Green) && Same(Blue, other.Blue);
        }

        public override int GetHashCode()
        {
            return Red == null ? 0 : Red.Length;
        }

        public static bool operator ==(RAMP left, RAMP right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(RAMP left, RAMP right)
        {
            return !left.Equals(right);
        }

        private static bool Same(UInt16[] a, UInt16[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }
    }
}
