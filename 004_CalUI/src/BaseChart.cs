using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Base of the chart controls: holds the target and measured series bindings of the chart view
    /// model; a chart redraws a group whenever its list is replaced.
    /// </summary>
    public class BaseChart : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public static readonly DependencyProperty TargetSeriesDataProperty =
            DependencyProperty.Register("TargetSeriesData", typeof(List<SeriesBindingInfo>), typeof(BaseChart),
            new PropertyMetadata(null, (o, e) => ((BaseChart)o).ResetTargetSeriesData()));

        public static readonly DependencyProperty MeasuredSeriesDataProperty =
            DependencyProperty.Register("MeasuredSeriesData", typeof(List<SeriesBindingInfo>), typeof(BaseChart),
            new PropertyMetadata(null, (o, e) => ((BaseChart)o).ResetMeasuredSeriesData()));

        /// <summary>
        /// An unset list reads as empty, so a reset then removes the group's series.
        /// </summary>
        public List<SeriesBindingInfo> TargetSeriesData
        {
            get { return (List<SeriesBindingInfo>)GetValue(TargetSeriesDataProperty) ?? new List<SeriesBindingInfo>(); }
            set { SetValue(TargetSeriesDataProperty, value); }
        }

        public List<SeriesBindingInfo> MeasuredSeriesData
        {
            get { return (List<SeriesBindingInfo>)GetValue(MeasuredSeriesDataProperty) ?? new List<SeriesBindingInfo>(); }
            set { SetValue(MeasuredSeriesDataProperty, value); }
        }

        protected virtual void ResetTargetSeriesData()
        {
        }

        protected virtual void ResetMeasuredSeriesData()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
