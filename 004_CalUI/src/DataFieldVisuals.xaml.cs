using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalUI
{
    /// <summary>
    /// The value of a data field window (the data context), put in the field's format string.
    /// </summary>
    public partial class DataFieldVisuals : UserControl
    {
        public DataFieldVisuals()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// The format string (for example "Gamma: {0}") with the field's value as text in place of {0}.
    /// </summary>
    public class DataFieldFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(values[0] as string ?? "{0}", values[1] as string);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
