/*
 * Describes a lookup table's code range: the list of raw hardware codes from a minimum to a
 * maximum index, the top active and calibrated codes, and the codes taken as 0% and 100%, each
 * paired with a value from Utility.GetPercentActualFromBit. The constructor sets the readonly
 * fields once. The settable properties hold options that start from defaults: black included,
 * white excluded and log grayscale interpolation.
 */
namespace Cal.CalIO
{
    using Cal.CalIO;

    using CalAppPlatform;


    public class LUT_Description
    {
        public readonly ushort MaxIndex;
        public readonly ushort MaxActivePointIndex;
        public readonly double MaxActivePoint_Val;

        public readonly ushort MaxCalibratedPointIndex;
        public readonly double MaxCalibratedPoint_Val;

        public readonly ushort Perc0_Bit;
        public readonly double Perc0_Value;
        public readonly ushort bit_100_Perc;
        public readonly double bit_100_Perc_Val;

        public ushort[] RawHardwarePoints { get; set; }

        public readonly bool Is8Bit;
        public readonly bool IsVideo;

        public bool FinalLutContainsBlack { get; set; }
        public bool FinalLutContainsWhite { get; set; }

        public GrayscalePriorityInterpolationMethod GSInterpolationMethod { get; set; }

        public string IO_Message { get; private set; }

        /// <summary>
        /// Lists every code from minIndex to maxIndex inclusive, e.g. 16 and 19 give {16, 17, 18,
        /// 19}; a maxIndex below minIndex makes the length negative and the array creation throws.
        /// </summary>
        private ushort[] InitAvailableIndexes(ushort minIndex, ushort maxIndex)
        {
            var result = new ushort[maxIndex - minIndex + 1];
            for (ushort i = 0; i < result.Length; ++i)
            {
                result[i] = (ushort)(minIndex + i);
            }
            return result;
        }

        public LUT_Description(ushort minIndex, ushort maxIndex, ushort maxActivePointIndex, ushort maxCalibratedPointIndex, bool isVideo, bool is8Bit, string message)
        {
            // Is8Bit must be assigned before any GetValFromBit call below, since that method reads
            // it to convert codes to values.
            Is8Bit = is8Bit;
            IsVideo = isVideo;

            MaxIndex = maxIndex;
            RawHardwarePoints = InitAvailableIndexes(minIndex, maxIndex);
            MaxActivePointIndex = maxActivePointIndex;
            MaxActivePoint_Val = GetValFromBit(maxActivePointIndex);

            MaxCalibratedPointIndex = maxCalibratedPointIndex;
            MaxCalibratedPoint_Val = GetValFromBit(maxCalibratedPointIndex);

            FinalLutContainsBlack = true;
            FinalLutContainsWhite = false;

            // Video mode places 0% and 100% inside the code range, at 16 and 235 for 8-bit or 64
            // and 940 otherwise; full range uses 0 and the top code, 255 or 1023.
            if (isVideo)
            {
                Perc0_Bit = is8Bit ? (ushort)16 : (ushort)64;
                bit_100_Perc = is8Bit ? (ushort)235 : (ushort)940;
            }
            else
            {
                Perc0_Bit = 0;
                bit_100_Perc = is8Bit ? (ushort)255 : (ushort)1023;
            }

            Perc0_Value = GetValFromBit(Perc0_Bit);
            bit_100_Perc_Val = GetValFromBit(bit_100_Perc);

            IO_Message = message;

            GSInterpolationMethod = GrayscalePriorityInterpolationMethod.Log;
        }

        public double GetValFromBit(ushort bit)
        {
            return Cal.CalIO.Utility.GetPercentActualFromBit(bit, Is8Bit, false);
        }
    }
}
