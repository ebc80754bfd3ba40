using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace CalUI
{
    /// <summary>
    /// The slider window: a slider over the points of its data set, at the data set's cursor; moving
    /// it asks the window for that point's pattern, and it is off while the pattern is pending.
    /// </summary>
    public class SuperSlider : UserControl
    {
        public SuperSlider()
        {
            Slider slider = new Slider() { Minimum = 0, IsSnapToTickEnabled = true, TickFrequency = 1 };
            slider.SetBinding(RangeBase.MaximumProperty, new Binding("SliderPoints.Count") { Converter = new LastIndexConverter(), FallbackValue = 0.0 });
            slider.SetBinding(RangeBase.ValueProperty, new Binding("SliderValue") { Mode = BindingMode.TwoWay });
            slider.SetBinding(IsEnabledProperty, new Binding("IsSliderEnabled"));
            Content = slider;
        }

        private class LastIndexConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Math.Max(0.0, (int)value - 1);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
