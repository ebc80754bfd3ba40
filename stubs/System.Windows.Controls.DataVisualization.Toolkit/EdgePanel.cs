// Stands in for System.Windows.Controls.DataVisualization.Charting.Primitives.EdgePanel of the WPF toolkit's
// charting library: the panel of a chart's template that holds the plot area; here it stacks its children.
namespace System.Windows.Controls.DataVisualization.Charting.Primitives
{
    public class EdgePanel : Grid
    {
    }
}
