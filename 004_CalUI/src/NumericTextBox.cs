/*
 * Restricts typed input to digits and to the characters of the current culture's decimal separator
 * and negative sign. Marking PreviewTextInput as handled drops the whole incoming text whenever
 * any one of its characters fails.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalUI
{
    public class NumericTextBox : TextBox
    {
        public NumericTextBox()
            : base()
        {
            this.PreviewTextInput += TheTextBox_PreviewTextInput;
        }

        private void TheTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericChars(e.Text);
        }

        /// <summary>
        /// A character passes if it is a digit or appears anywhere in either culture string. Empty
        /// input returns true.
        /// </summary>
        private bool AreAllValidNumericChars(string str)
        {
            string decimalSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string negativeSign = CultureInfo.CurrentCulture.NumberFormat.NegativeSign;

            foreach (char c in str)
            {
                if (!Char.IsDigit(c) && !decimalSep.Contains(c) && !negativeSign.Contains(c))
                {
                    return false;
                }
            }

            return true;
        }
        
    }
}
