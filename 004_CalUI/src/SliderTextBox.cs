using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalUI
{
    /// <summary>
    /// A slider with a text box beside it, both editing TheValue within Minimum..Maximum in steps
    /// of Increment.
    /// </summary>
    public class SliderTextBox : UserControl
    {
        public static readonly DependencyProperty TheValueProperty = DependencyProperty.Register("TheValue", typeof(double), typeof(SliderTextBox),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(SliderTextBox));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(SliderTextBox));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(double), typeof(SliderTextBox));

        public SliderTextBox()
        {
            Slider slider = new Slider() { IsSnapToTickEnabled = true, MinWidth = 100 };
            slider.SetBinding(Slider.ValueProperty, new Binding("TheValue") { Source = this, Mode = BindingMode.TwoWay });
            slider.SetBinding(Slider.MinimumProperty, new Binding("Minimum") { Source = this });
            slider.SetBinding(Slider.MaximumProperty, new Binding("Maximum") { Source = this });
            slider.SetBinding(Slider.TickFrequencyProperty, new Binding("Increment") { Source = this });
            TextBox text = new TextBox() { MinWidth = 50 };
            text.SetBinding(TextBox.TextProperty, new Binding("TheValue") { Source = this, Mode = BindingMode.TwoWay });
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(text, Dock.Right);
            panel.Children.Add(text);
            panel.Children.Add(slider);
            Content = panel;
        }

        public double TheValue { get { return (double)GetValue(TheValueProperty); } set { SetValue(TheValueProperty, value); } }
        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double Increment { get { return (double)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }
    }
}
