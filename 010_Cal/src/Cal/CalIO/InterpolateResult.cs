/*
 * Collects pairs of interpolated and target LUT points and summarizes how far apart they are as
 * colors. AddPointErrors wraps each pair in a TripletPair, whose constructor does all the
 * conversion work at once: it computes absolute and relative channel differences, scales values
 * between the LUT black and reference white, linearizes them through the gamma formula, converts
 * them to XYZ in the native gamut and builds the delta E values. CalulateFinalPoints is called
 * after the pairs are added. It resets the summary properties and recomputes them over every
 * stored pair, so calling it again after more additions gives current figures.
 */
using System;
using System.Collections.Generic;

namespace Cal.CalIO
{
    public class InterpolateResult
    {
        /// <summary>
        /// Supplies the gamut, gamma, luminance range and LUT levels used for every pair added.
        /// </summary>
        private Required_DE_Elements de_Info;

        private readonly List<TripletPair> data = new List<TripletPair>();

        public string DataSet { get; set; }

        /// <summary>
        /// Set by the caller and never derived from the stored pairs; TotalPoints adds it to the
        /// stored pair count.
        /// </summary>
        public int SourceDataCout { get; set; }

        public int InterpolatedCount { get { return data.Count; } }

        public int TotalPoints { get { return SourceDataCout + InterpolatedCount; } }

        public double Average_dE { get; private set; }

        public double RMS_dE { get; private set; }

        public double Biggest_dE { get; private set; }

        /// <summary>
        /// CalulateFinalPoints does not reset this, so it keeps its earlier value when no pair has
        /// a dE2000 above 0.
        /// </summary>
        public RGB_Triplet BiggestDE_Index { get; private set; }

        /// <summary>
        /// Over1, Over2, Over3 and Over5 count pairs whose dE2000 is strictly greater than 1, 2, 3
        /// and 5, so the counts overlap: a dE2000 of 3.5 counts toward Over1, Over2 and Over3 but
        /// not Over5.
        /// </summary>
        public int Over1 { get; private set; }

        public int Over2 { get; private set; }

        public int Over3 { get; private set; }

        public int Over5 { get; private set; }

        public InterpolateResult(Required_DE_Elements de_Info)
        {
            this.de_Info = de_Info;
        }

        public void AddPointErrors(CubeLUT_Point_XML interpolatedPoint, CubeLUT_Point_XML targetPoint)
        {
            TripletVal ip = new TripletVal(interpolatedPoint);
            TripletVal tp = new TripletVal(targetPoint);
            // The TripletPair constructor throws ArgumentOutOfRangeException when the two points
            // have different lattice indices, which happens before the Add, so data stays
            // unchanged.
            TripletPair tripletPair = new TripletPair(ip, tp, de_Info.NativeGamut, de_Info.Gamma, de_Info.MinY, de_Info.MaxY, de_Info.LutBlack, de_Info.LutRefWhite);
            data.Add(tripletPair);
        }

        public void CalulateFinalPoints()
        {
            Biggest_dE = 0;
            Average_dE = 0;
            RMS_dE = 0;
            Over1 = 0;
            Over2 = 0;
            Over3 = 0;
            Over5 = 0;
            foreach (TripletPair tripletPair in data)
            {
                tripletPair.GetTripletDiff();
                // The comparison is strict, so on a tie the first pair keeps the index, and pairs
                // with a dE2000 of 0 never set it.
                if (Biggest_dE < tripletPair.DEs.dE2000)
                {
                    Biggest_dE = tripletPair.DEs.dE2000;
                    BiggestDE_Index = tripletPair.Triplet;
                }
                Average_dE += tripletPair.DEs.dE2000;
                RMS_dE += tripletPair.DEs.dE2000 * tripletPair.DEs.dE2000;
                if (tripletPair.DEs.dE2000 > 1.0)
                {
                    Over1++;
                }
                if (tripletPair.DEs.dE2000 > 2.0)
                {
                    Over2++;
                }
                if (tripletPair.DEs.dE2000 > 3.0)
                {
                    Over3++;
                }
                if (tripletPair.DEs.dE2000 > 5.0)
                {
                    Over5++;
                }
                tripletPair.GetTripletPercDiff();
            }
            var average_tripletPair_Count = (double)data.Count;
            // With no pairs, Average_dE and RMS_dE stay at the 0 set by the reset above, which
            // avoids a division by zero.
            if (average_tripletPair_Count > 0)
            {
                Average_dE /= average_tripletPair_Count;
                RMS_dE = Math.Pow(RMS_dE / average_tripletPair_Count, 0.5);
            }
            else
            {
                Average_dE = 0;
            }
        }

        /// <summary>
        /// Holds one interpolated and target point for the same lattice index, with every
        /// difference computed eagerly in the constructor.
        /// </summary>
        private struct TripletPair
        {
            public readonly TripletVal Interpolated;
            public readonly TripletVal Target;
            public readonly RGB_Triplet Triplet;
            public readonly double RedDiff;
            public readonly double BlueDiff;
            public readonly double GreenDiff;
            public readonly double RedPercDiff;
            public readonly double BluePercDiff;
            public readonly double GreenPercDiff;
            public readonly DeltaEs DEs;

            public double TripletDiff { get { return RedDiff + BlueDiff + GreenDiff; } }

            public TripletPair(TripletVal interpolated, TripletVal target, CalGamut gamut, IGammaFormula gammaFormula, double minY, double maxY, double lutBlackLevel, double lutWhiteLevel)
            {
                this.Interpolated = interpolated;
                this.Target = target;
                // A pair is only meaningful for one lattice node, so mismatched triplets are
                // rejected.
                if (interpolated.Triplet != target.Triplet)
                {
                    throw new ArgumentOutOfRangeException();
                }
                this.Triplet = interpolated.Triplet;
                this.RedDiff = Math.Abs(interpolated.Red - target.Red);
                this.GreenDiff = Math.Abs(interpolated.Green - target.Green);
                this.BlueDiff = Math.Abs(interpolated.Blue - target.Blue);

                // Check for - / 0 incase a value of a target triplet is 0
                if (target.Red != 0)
                {
                    // The relative difference is a fraction, not a percentage, e.g. interpolated
                    // 55 and target 50 give 5 / 50 = 0.1.
                    this.RedPercDiff = this.RedDiff / target.Red;
                }
                else
                {
                    // When the target channel is 0, the relative difference falls back to the
                    // absolute difference, e.g. interpolated 2 gives 2.
                    this.RedPercDiff = this.RedDiff;
                }

                if (target.Green != 0)
                {
                    this.GreenPercDiff = this.GreenDiff / target.Green;
                }
                else
                {
                    this.GreenPercDiff = this.GreenDiff;
                }

                if (target.Blue != 0)
                {
                    this.BluePercDiff = this.BlueDiff / target.Blue;
                }
                else
                {
                    this.BluePercDiff = this.BlueDiff;
                }

                // Both points are converted the same way so that their XYZ values are comparable.
                StimulusRGB targetStim = GetStim(target, lutBlackLevel, lutWhiteLevel);
                StimulusRGB iStim = GetStim(interpolated, lutBlackLevel, lutWhiteLevel);

                LinearRGB linTarget = targetStim.GetLinear(gammaFormula, minY, maxY);
                LinearRGB linI = iStim.GetLinear(gammaFormula, minY, maxY);

                XnYnZn xyz1 = Formulas.RGBtoXYZ_(linTarget, gamut, maxY);
                XnYnZn xyz2 = Formulas.RGBtoXYZ_(linI, gamut, maxY);

                // The interpolated XYZ is passed first and the target second, both relative to the
                // gamut white and maxY.
                this.DEs = new DeltaEs(xyz2, xyz1, gamut.White, maxY);
            }

            /// <summary>
            /// Maps a value onto the black-to-white range: (v − black) / (white − black), e.g.
            /// black 16, white 235 and value 125.5 give 109.5 / 219 = 0.5. Values outside the range
            /// give results below 0 or above 1.
            /// </summary>
            private static StimulusRGB GetStim(TripletVal val, double blackLevel, double whiteLevel)
            {
                var r = whiteLevel - blackLevel;
                var rs = (val.Red - blackLevel) / r;
                var gs = (val.Green - blackLevel) / r;
                var bs = (val.Blue - blackLevel) / r;
                return new StimulusRGB(rs, gs, bs);
            }

            public double GetTripletDiff()
            {
                return this.RedDiff + this.BlueDiff + this.GreenDiff;
            }

            public double GetTripletPercDiff()
            {
                return this.RedPercDiff + this.BluePercDiff + this.GreenPercDiff;
            }
        }

        private struct TripletVal
        {
            public readonly RGB_Triplet Triplet;
            public readonly double Red;
            public readonly double Green;
            public readonly double Blue;

            public readonly int RedBit;
            public readonly int GreenBit;
            public readonly int BlueBit;

            public TripletVal(RGB_Triplet triplet, double red, double green, double blue)
            {
                this.Triplet = triplet;
                this.Red = red;
                this.Green = green;
                this.Blue = blue;
                // Treats values as a 0–100 scale and converts them to 8-bit, so 100 gives 255.
                // Math.Round rounds half to even, so 50 × 2.55 = 127.5 becomes 128.
                this.RedBit = (int)Math.Round(this.Red * 2.55);
                this.GreenBit = (int)Math.Round(this.Green * 2.55);
                this.BlueBit = (int)Math.Round(this.Blue * 2.55);
            }

            public TripletVal(CubeLUT_Point_XML point)
            {
                // Takes the lattice indices from the point and passes the fourth argument as
                // false.
                Triplet = new RGB_Triplet(point.RedIndex, point.GreenIndex, point.BlueIndex, false);
                this.Red = point.RedValue;
                this.Green = point.GreenValue;
                this.Blue = point.BlueValue;
                this.RedBit = (int)Math.Round(this.Red * 2.55);
                this.GreenBit = (int)Math.Round(this.Green * 2.55);
                this.BlueBit = (int)Math.Round(this.Blue * 2.55);
            }

            public override string ToString()
            {
                // Prints the lattice indices first, then the values to at most two decimals, then
                // the 8-bit values.
                return string.Format("point:{6},{7},{8} , values: {0}, {1}, {2} | {3}, {4}, {5}", new object[] { Red.ToString("0.##"), Green.ToString("0.##"), Blue.ToString("0.##"), RedBit, GreenBit, BlueBit, Triplet.Red, Triplet.Green, Triplet.Blue });
            }
        }
    }
}
