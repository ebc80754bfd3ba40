/*
 * Describes a bar, line or column chart view model. It holds lists of target and measured series
 * bindings and trend lines, the axis types and orientation of both axes, and an event that asks
 * for old series to be cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalMAN_Workflow
{
    public interface IBarLineColumnVM : INotifyPropertyChanged
    {
        IBaseLineChartWindow LineChartWindow { get; }

        List<SeriesBindingInfo> TargetBindings { get; set; }

        List<SeriesBindingInfo> MeasuredBindings { get; set; }

        List<TrendLineInfo> TrendLines { get; set; }

        AxisType XAxisType { get; }

        AxisType YAxisType { get; }

        bool IsHorizontal { get; }

        event EventHandler ClearAllOldSeriesRequest;
    }
}
