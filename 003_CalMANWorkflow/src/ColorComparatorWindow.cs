using Cal.CalIO;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Shows the current point of the selected run type beside its target (the UI draws the two
    /// colour patches); CurrentPoint follows the data set's cursor.
    /// </summary>
    public class ColorComparatorWindow : ChildWindow
    {
        public ColorComparatorWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(childContext, ChildWindowTypes.COLOR_COMPARATOR, parent, restoreData, new ChartSubType[] { ChartSubType.NOSUBTYPE },
            new RunType[] { RunType.GrayScale, RunType.Gamut, RunType.GamutSaturationRamps, RunType.ColorChecker })
        {
            RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
            ResetBinding();
        }

        public static readonly SimpleDependencyProperty CurrentPointProperty =
            SimpleDependencyProperty.Register("CurrentPoint", typeof(MeasureDataPoint), typeof(ColorComparatorWindow));
        public MeasureDataPoint CurrentPoint
        {
            get { return (MeasureDataPoint)GetValue(CurrentPointProperty); }
            set { SetValue(CurrentPointProperty, value); }
        }

        private void RunTypeProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentRunType")
            {
                ResetBinding();
            }
        }

        private void ResetBinding()
        {
            this.SetBinding(CurrentPointProperty,
                new Binding("ChildCalContext.Data." + DataSetName(RunTypeProp.CurrentRunType) + ".CurrentSingleMeasure") { Source = this.childWindowContext });
        }

        private static string DataSetName(RunType runType)
        {
            switch (runType)
            {
                case RunType.Gamut:
                    return "GamutData";
                case RunType.GamutSaturationRamps:
                    return "GamutSaturationData";
                case RunType.ColorChecker:
                    return "ColorCheckerData";
                default:
                    return "GrayScaleData";
            }
        }

        protected override void DisposeManaged()
        {
            if (RunTypeProp != null)
            {
                RunTypeProp.PropertyChanged -= RunTypeProp_PropertyChanged;
            }
            base.DisposeManaged();
        }
    }
}
