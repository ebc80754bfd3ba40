using Cal.CalIO;
using CalAppPlatform;
using ClientPlatform;
using System;
using System.Globalization;
using System.Linq;
using WorkstationUI_Model;

namespace WorkstationUI_WPF
{
    /// <summary>
    /// Converts white points into display-ready strings
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(WhitePointTargets), typeof(string))]
    public class WhitePointLocalizer : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The resource key is built from the enum member name. For example, a member named X
            // looks up "wp_Xs4Desc", so every WhitePointTargets member needs a matching entry.
            if (value != null)
            {
                return Localizer.LOC("wp_" + value.ToString() + "s4Desc");
            }
            return string.Empty;
        }

        // No convert, is a one way binding with no change callback at run time
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns a string instead of throwing. Bindings through this converter are one way.
            return "error";
        }
    }

    /// <summary>
    /// Converter for localizing brightness descriptions
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(int), typeof(string))]
    public class BrightnessDescriptonLocalizer : System.Windows.Data.IValueConverter
    {
        public static double PeakD65Nits = double.MaxValue;
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double is handled. An int or null gives an empty string.
            if (value is double)
            {
                // The cast truncates toward zero, so 149.9 becomes 149.
                int nits = (int)Math.Min((double)value, int.MaxValue);

                // Values at or above the factory maximum use the 300-nit text. With a maximum of
                // 250, an input of 260 is described as 300.
                if (nits >= WorkstationMainContext.FactoryCalData.MaxCalibratedNits)
                {   // BrightnessTargets does not have an Enum for this
                    // Use the 300 Nit string which is more detailed
                    nits = (int)BrightnessTargets.VeryBrightTarget;
                }

                string ret;
                // Cast<int> requires an int underlying type for BrightnessTargets. A match uses
                // the member name plus "s4Desc" as the key, and other levels use the custom text.
                if (Enum.GetValues(typeof(BrightnessTargets)).Cast<int>().Contains(nits))
                    ret = Localizer.LOC(((BrightnessTargets)nits) + "s4Desc");
                else
                    ret = Localizer.LOC("customBrightness_s4Desc");

                // Either text may carry a {0} placeholder, which is filled with the whole nits
                // value, so 120 gives "120".
                ret = ret.Replace("{0}", nits.ToString("0"));
                return ret;
            }
            return "";
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "error";
        }
    }

    /// <summary>
    /// Converts an intent and its brightness into a localized name
    /// </summary>
    public class IntentNameLocalizer : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding" /> produces. The value <see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the source binding has no value to provide for conversion.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.A return value of <see cref="T:System.Windows.DependencyProperty" />.<see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> if it is available, or else will use the default value.A return value of <see cref="T:System.Windows.Data.Binding" />.<see cref="F:System.Windows.Data.Binding.DoNothing" /> indicates that the binding does not transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> or the default value.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A MultiBinding can pass DependencyProperty.UnsetValue while its sources load. Any
            // input that is not an intent and a double gives an empty string.
            if (values.Length == 2 && values[0] is CalibrationIntent && values[1] is double)
            {
                CalibrationIntent intent = (CalibrationIntent)values[0];
                double nits = (double)values[1];

                return Convert(intent, nits);
            }

            return "";
        }

        /// <summary>
        /// Also called directly by WizardStep3 to name the target. nits.ToString() uses the current
        /// culture and keeps fractions, so 120.5 prints as "120.5" or "120,5".
        /// </summary>
        public static string Convert(CalibrationIntent intent, double nits)
        {
            return Localizer.LOC(intent + "s4Desc").Replace("{0}", nits.ToString());
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>An array of values that have been converted from the target value back to the source values.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Names only flow one way. A two-way binding through this converter throws.
            throw new Exception("Not implemented");
        }
    }
    /// <summary>
    /// Converts double.max into a recognizable max (the factory calibrated maximum)
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(double), typeof(double))]
    public class MaxLuminanceLimiter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // double.MaxValue marks unlimited brightness and is shown as the factory-calibrated
            // maximum. All other values pass through unchanged.
            if (value != null && value is double && (double)value == double.MaxValue)
            {
                return WorkstationMainContext.FactoryCalData.MaxCalibratedNits;
            }
            return value;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Not inverted: the factory maximum written back stays that number and does not become
            // the double.MaxValue sentinel.
            return value;
        }
    }
}
