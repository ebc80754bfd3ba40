/*
 * Describes an axis with scale bounds and measured bounds, which SetMeasuredMinMax sets. It also
 * has an optional tick, an AxisProperty and an event raised when the recommended values change.
 */
using System;

namespace CalMAN_Workflow
{
    public interface IAxisType
    {
        event EventHandler RecomendedAxisValuesChanged;

        double ScaleMin { get; }
        double ScaleMax { get; }

        double MeasuredMinValue { get; }
        double MeasuredMaxValue { get; }

        void SetMeasuredMinMax(double min, double max);

        double? Tick { get; set; }

        AxisProperty AxisProp { get; set; }
    }
}
