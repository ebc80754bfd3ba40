/*
 * Exposes a line chart window's axis and chart style properties.
 */
namespace CalMAN_Workflow
{
    public interface IBaseLineChartWindow
    {
        AxisProperty AxisProp { get; }

        ChartStyleProperty ChartStyleProp { get; }
    }
}
