/*
 * Exposes a chart window's sub-type, run type, single-point checkbox and axis properties.
 */
namespace CalMAN_Workflow
{
    public interface IBaseChartWindow
    {
        SubTypeChartProperty SubTypeProps { get; }

        RunTypeProperty RunTypeProp { get; }

        CheckBoxProperty SinglePoint { get; }

        AxisProperty AxisProp { get; }
    }
}
