using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Cal.CalIO;

namespace CalUI
{
    /// <summary>
    /// The uniformity window: its grid of zones, rows by columns, each showing its point at the
    /// data set's cursor in that point's uniformity colour: the luminance and, when the window's
    /// centre error box is on, the dE2000 to the centre zone.
    /// </summary>
    public partial class UniformityChartControl : UserControl
    {
        public UniformityChartControl()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// The point of a uniformity zone (the first value) at the zone's cursor (the second); the third,
    /// the zone's count, makes the point be read again once the zone's list is rebuilt.
    /// </summary>
    public class ZonePointConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            UniformityCollection zone = values[0] as UniformityCollection;
            return (zone != null && values[1] is int) ? zone.GetByPatternIndex((int)values[1]) : null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
