/*
 * Converts a comma-separated list of signal levels between percent, 8-bit video and 8-bit PC form.
 * Each conversion parses the text with StringToDoubleArray and returns the input unchanged if
 * parsing fails or the text is already in the wanted form. Otherwise it maps each value through
 * the CalIO utility's bit and percent helpers and rejoins the results with ", ". Conversions
 * between the two 8-bit forms go through percent first.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using Cal;

namespace CalUI
{
    public static class StringsToBits
    {
        public static string GetPercentageString(string values, ViewEditType currentType)
        {
            double[] dblValues;
            try
            {
                // A parse failure returns the original text unchanged, after StringToDoubleArray
                // has already shown its message box.
                dblValues = StringToDoubleArray(values);
            }
            catch
            {
                return values;
            }

            // NoChanges text is treated as already being percent, which the other two conversions
            // also assume.
            if (currentType == ViewEditType.NoChanges)
                return values;

            // These flags tell the helper which 8-bit range the input values are in.
            bool isVideo = (currentType == ViewEditType._8Bit_Video);
            bool isVideoOr8BitPC = ((currentType == ViewEditType._8Bit_Video) || (currentType == ViewEditType._8Bit_PC));

            string newValues = "";
            for (int i = 0; i < dblValues.Length; i++)
            {
               // Bit values are floored to whole numbers before conversion, so 16.7 is treated as
               // 16.
               if(newValues == "")
                  newValues += Cal.CalIO.Utility.GetPercentRoundedFromBit((int)Math.Floor(dblValues[i]), isVideoOr8BitPC, isVideo);
               else
                  newValues += ", " + Cal.CalIO.Utility.GetPercentRoundedFromBit((int)Math.Floor(dblValues[i]), isVideoOr8BitPC, isVideo);
            }
            return newValues;
        }

        public static string Get8BitVideoString(string values, ViewEditType currentType)
        {
            double[] dblValues;
            try
            {
                dblValues = StringToDoubleArray(values);
            }
            catch
            {
                return values;
            }

            if (currentType == ViewEditType._8Bit_Video)
                return values;

            bool isVideo = (currentType == ViewEditType._8Bit_Video);
            bool isVideoOr8BitPC = ((currentType == ViewEditType._8Bit_Video) || (currentType == ViewEditType._8Bit_PC));

            string newValues = "";

            // PC levels are turned into percent here and then into video levels below. NoChanges
            // input is already percent, so it goes straight to the second loop.
            if (currentType == ViewEditType._8Bit_PC)
            {
                for (int i = 0; i < dblValues.Length; i++)
                  dblValues[i] = Cal.CalIO.Utility.GetPercentRoundedFromBit((int)Math.Floor(dblValues[i]), isVideoOr8BitPC, isVideo);
            }

            for (int i = 0; i < dblValues.Length; i++)
            {
                // GetBitFromPercent gets true as its last flag here and false in the PC
                // conversion; that flag is the only difference between the two output forms.
                if (newValues == "")
                    newValues += Cal.CalIO.Utility.GetBitFromPercent(dblValues[i], true, true);
                else
                    newValues += ", " + Cal.CalIO.Utility.GetBitFromPercent(dblValues[i], true, true);
            }

            return newValues;
        }

        public static string Get8BitPC_String(string values, ViewEditType currentType)
        {
            double[] dblValues;
            try
            {
                dblValues = StringToDoubleArray(values);
            }
            catch
            {
                return values;
            }

            if (currentType == ViewEditType._8Bit_PC)
                return values;

            bool isVideo = (currentType == ViewEditType._8Bit_Video);
            bool isVideoOr8BitPC = ((currentType == ViewEditType._8Bit_Video)||(currentType == ViewEditType._8Bit_PC));                

            string newValues = "";

            // Video levels are turned into percent first. NoChanges input skips this step because
            // it is already percent.
            if (currentType == ViewEditType._8Bit_Video)
            {
                for (int i = 0; i < dblValues.Length; i++)
                    dblValues[i] = Cal.CalIO.Utility.GetPercentRoundedFromBit((int)Math.Floor(dblValues[i]), isVideoOr8BitPC, isVideo);
            }

            for (int i = 0; i < dblValues.Length; i++)
            {
                if (newValues == "")
                    newValues += Cal.CalIO.Utility.GetBitFromPercent(dblValues[i], true, false);
                else
                    newValues += ", " + Cal.CalIO.Utility.GetBitFromPercent(dblValues[i], true, false);
            }

            return newValues;
        }

        /// <summary>
        /// Null or blank input yields an empty array, and any entry that is not a number throws.
        /// </summary>
        public static double[] StringToDoubleArray(string values)
        {
            if (values == null) return new double[0];
            string[] strValues = values.Trim().Split(',');
            // Empty or whitespace-only input gives an empty array instead of one failed parse. An
            // empty entry inside the list, as in "1,,2", still fails.
            if (strValues.Length == 1 && string.IsNullOrEmpty(strValues[0])) return new double[0];
            double[] dblValues = new double[strValues.Length];
            for (int i = 0; i < dblValues.Length; i++)
            {
                try
                {
                    // Surrounding spaces are accepted, so "10, 20" parses to 10 and 20.
                    dblValues[i] = double.Parse(strValues[i]);
                }
                catch 
                {
                    // The user is shown the bad entry and the exception is rethrown, so callers
                    // still see the failure.
                    System.Windows.MessageBox.Show("Could not Convert_xyY_XYZ '" + strValues[i] + "' to a decimal newDepVal");
                    throw;
                }
            }
            return dblValues;
        }

    }
}
