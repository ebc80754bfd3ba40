using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// A 3D LUT: a grid of points (the same code values on each axis) keyed by colorspace index.
    /// A code value off the grid reads as the trilinear blend of the eight grid points around it.
    /// </summary>
    public abstract class CubeLUT_Control
    {
        protected CubeLUT_Control(ushort[] availableIndexes, bool is8Bit)
        {
            AvailableIndexes = availableIndexes.Distinct().OrderBy(index => index).ToArray();
            Is8Bit = is8Bit;
        }

        public Dictionary<ulong, CubeLUT_Point> LUT { get; } = new Dictionary<ulong, CubeLUT_Point>();

        /// <summary>
        /// The grid's code values on each axis, ascending, at the LUT's bit depth.
        /// </summary>
        public ushort[] AvailableIndexes { get; protected set; }
        public bool Is8Bit { get; protected set; }

        /// <summary>
        /// Set when a point changed since the LUT was last interpolated.
        /// </summary>
        public bool RequiredInterpolation { get; set; }

        protected abstract CubeLUT_Point CreatePoint(ushort red, ushort green, ushort blue);

        protected void InitGrid()
        {
            LUT.Clear();
            foreach (var red in AvailableIndexes)
            {
                foreach (var green in AvailableIndexes)
                {
                    foreach (var blue in AvailableIndexes)
                    {
                        var point = CreatePoint(red, green, blue);
                        LUT[point.LutspaceIndex] = point;
                    }
                }
            }
        }

        /// <summary>
        /// Marks every point as produced by interpolation rather than set by hand.
        /// </summary>
        public void SetAllInterpolated()
        {
            foreach (var point in LUT.Values)
            {
                point.IsManualSet = false;
            }
        }

        /// <summary>
        /// The point at an 8-bit code value: the LUT's own point when it has one, otherwise a
        /// point carrying the values blended from the grid.
        /// </summary>
        public CubeLUT_Point GetBy8BitIndex(ulong index8Bit)
        {
            var own = LUT.Values.FirstOrDefault(point => point.LutspaceIndex8Bit == index8Bit);
            if (own != null)
            {
                return own;
            }
            ushort red, green, blue;
            Colorspace.DecodeIndexRGB(index8Bit, out red, out green, out blue);
            if (!Is8Bit)
            {
                red = Utility.Shift_8Bit_To_10Bit(red);
                green = Utility.Shift_8Bit_To_10Bit(green);
                blue = Utility.Shift_8Bit_To_10Bit(blue);
            }
            double r, g, b;
            Interpolate(red, green, blue, out r, out g, out b);
            return new CubeLUT_Point_Virtual(this, red, green, blue, !Is8Bit, r, g, b);
        }

        void Interpolate(ushort red, ushort green, ushort blue, out double r, out double g, out double b)
        {
            int ri, gi, bi;
            double rf = AxisPosition(red, out ri), gf = AxisPosition(green, out gi), bf = AxisPosition(blue, out bi);
            r = g = b = 0;
            for (int corner = 0; corner < 8; corner++)
            {
                int dr = corner & 1, dg = (corner >> 1) & 1, db = (corner >> 2) & 1;
                double weight = (dr == 1 ? rf : 1 - rf) * (dg == 1 ? gf : 1 - gf) * (db == 1 ? bf : 1 - bf);
                if (weight == 0)
                {
                    continue;
                }
                var point = LUT[Colorspace.EncodeRGB_Index(AvailableIndexes[ri + dr], AvailableIndexes[gi + dg], AvailableIndexes[bi + db])];
                r += weight * point.Red;
                g += weight * point.Green;
                b += weight * point.Blue;
            }
        }

        /// <summary>
        /// The grid cell a code value falls in (its lower index) and the fraction across it.
        /// </summary>
        double AxisPosition(ushort value, out int lower)
        {
            var axis = AvailableIndexes;
            if (axis.Length == 1 || value <= axis[0])
            {
                lower = 0;
                return 0;
            }
            if (value >= axis[axis.Length - 1])
            {
                lower = axis.Length - 2;
                return 1;
            }
            lower = Array.FindLastIndex(axis, index => index <= value);
            return (value - axis[lower]) / (double)(axis[lower + 1] - axis[lower]);
        }
    }

    /// <summary>
    /// The display's own hardware 3D LUT; its points read and write the display controls.
    /// </summary>
    public class CubeLUT_Control_DDC : CubeLUT_Control
    {
        readonly CalDisplay display;

        public CubeLUT_Control_DDC(CalDisplay display, ushort[] availableIndexes, bool is8Bit) : base(availableIndexes, is8Bit)
        {
            this.display = display;
            InitGrid();
        }

        protected override CubeLUT_Point CreatePoint(ushort red, ushort green, ushort blue)
        {
            return new CubeLUT_Point_DDC(display, this, red, green, blue, !Is8Bit);
        }
    }

    /// <summary>
    /// A LUT held in software (built by calibration and loaded into the display or a source);
    /// its points start as the identity and can be added off the grid.
    /// </summary>
    public class CubeLUT_Control_Virtual : CubeLUT_Control
    {
        /// <param name="grayLevels">The gray code values the LUT is built on; its length gives the
        /// bit depth (256 for 8 bit).</param>
        public CubeLUT_Control_Virtual(BitArray grayLevels) : base(Levels(grayLevels), grayLevels.Length <= 256)
        {
            InitGrid();
        }

        static ushort[] Levels(BitArray mask)
        {
            return Enumerable.Range(0, mask.Length).Where(bit => mask[bit]).Select(bit => (ushort)bit).ToArray();
        }

        protected override CubeLUT_Point CreatePoint(ushort red, ushort green, ushort blue)
        {
            return new CubeLUT_Point_Virtual(this, red, green, blue, !Is8Bit);
        }

        /// <summary>
        /// The bounds of a point's channel values: percent, 0 to 100, one code value per step.
        /// </summary>
        public IAutomatiableControlDescription LutInfo
        {
            get
            {
                double step = 100.0 / (Is8Bit ? 255 : 1023);
                return new Valmenex.LorneBex.AutomatiableControlDescription() { StepSize = step, StepNative = step };
            }
        }

        /// <summary>
        /// Rebuilds the grid on new axis values (identity points).
        /// </summary>
        public void InitPoints(ushort[] gridIndexes, ushort[] grayIndexes, bool isVideoLevels)
        {
            AvailableIndexes = gridIndexes.Concat(grayIndexes).Distinct().OrderBy(index => index).ToArray();
            InitGrid();
            RequiredInterpolation = true;
        }

        /// <summary>
        /// Adds an identity point at a code value if the LUT has none there.
        /// </summary>
        public void AddPoint(ulong lutKey, bool isManualSet)
        {
            if (!LUT.ContainsKey(lutKey))
            {
                CheckAddPoint(lutKey).IsManualSet = isManualSet;
            }
        }

        public CubeLUT_Point CheckAddPoint(ulong lutKey)
        {
            CubeLUT_Point point;
            if (!LUT.TryGetValue(lutKey, out point))
            {
                ushort red, green, blue;
                Colorspace.DecodeIndexRGB(lutKey, out red, out green, out blue);
                point = CreatePoint(red, green, blue);
                LUT[lutKey] = point;
                RequiredInterpolation = true;
            }
            return point;
        }
    }
}
