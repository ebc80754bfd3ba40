/*
 * Holds a 3D LUT point entirely in memory, with no hardware behind it. Values start either from
 * the grid indices or from explicit values. Each channel setter snaps its input to the 8-bit or
 * 10-bit step grid before storing it and raising a property change.
 */
namespace Cal.CalIO
{
    using System;

    public class CubeLUT_Point_Virtual : CubeLUT_Point
    {
        private double _Red;
        private double _Green;
        private double _Blue;

        /// <summary>
        /// Initializes a new instance of the CubeLUT_Point_Virtual class.
        /// </summary>
        internal CubeLUT_Point_Virtual(CubeLUT_Control parentLUT,
                               ushort redIndex,
                               ushort greenIndex,
                               ushort blueIndex,
                               bool is10Bit)
            : base(parentLUT, redIndex, greenIndex, blueIndex, is10Bit)
        {
            // Initial values are derived from the indices alone and are not passed through
            // RoundPercentForBits.
            _Red = Utility.GetPercentActualFromBit(redIndex, !is10Bit, false);
            _Green = Utility.GetPercentActualFromBit(greenIndex, !is10Bit, false);
            _Blue = Utility.GetPercentActualFromBit(blueIndex, !is10Bit, false);
        }


        /// <summary>
        /// Initializes a new instance of the CubeLUT_Point_Virtual class.
        /// </summary>
        internal CubeLUT_Point_Virtual(CubeLUT_Control parentLUT,
                               ushort redIndex,
                               ushort greenIndex,
                               ushort blueIndex,
                               bool is10Bit,
                               double redVal,
                               double greenVal,
                               double blueVal)
            : base(parentLUT, redIndex, greenIndex, blueIndex, is10Bit)
        {
            // Explicit values are stored as given, without grid rounding, so they may lie between
            // steps until a setter rewrites them.
            _Red = redVal;
            _Green = greenVal;
            _Blue = blueVal;
        }


        public override double Red
        {
            get
            {
                return _Red;
            }
            set
            {
                // The raw input is compared with the stored rounded value, so setting an unrounded
                // value that rounds to the current one still stores it again and raises the change
                // again.
                if (value != _Red)
                {
                    _Red = RoundPercentForBits(value);
                    OnPropertyChanged("Red");
                }
            }
        }
        public override double Green
        {
            get
            {
                return _Green;
            }
            set
            {
                if (value != _Green)
                {
                    _Green = RoundPercentForBits(value);
                    OnPropertyChanged("Green");
                }
            }
        }
        public override double Blue
        {
            get
            {
                return _Blue;
            }
            set
            {
                if (value != _Blue)
                {
                    _Blue = RoundPercentForBits(value);
                    OnPropertyChanged("Blue");
                }
            }
        }

        private double RoundPercentForBits(double value)
        {
            return RoundPercentForBits(value, Is8Bit);
        }

        private static double RoundPercentForBits(double value, bool is8Bit)
        {
            if (is8Bit)
            {
                // Scales to the step count, rounds half to even, and scales back: 0.5 gives 127.5,
                // which rounds to 128, and the method returns 128/255, about 0.50196.
                return Math.Round(value * 255, MidpointRounding.ToEven) / 255;
            }
            else
            {
                // In the 10-bit case, 0.5 gives 511.5, which rounds to 512, and the method returns
                // 512/1023, about 0.50049.
                return Math.Round(value * 1023, MidpointRounding.ToEven) / 1023;
            }
        }

        protected override void DoSetRGB_Triplet(double red, double green, double blue)
        {
            // Going through the setters rounds each channel and can raise up to three separate
            // change notifications.
            Red = red;
            Green = green;
            Blue = blue;
        }
    }
}
