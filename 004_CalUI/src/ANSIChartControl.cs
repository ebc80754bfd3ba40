using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// The ANSI window: its grid of zones shown as the uniformity window shows its own (the ANSI
    /// window has no centre error box).
    /// </summary>
    public class ANSIChartControl : UserControl
    {
        public ANSIChartControl()
        {
            Content = new UniformityChartControl();
        }
    }
}
