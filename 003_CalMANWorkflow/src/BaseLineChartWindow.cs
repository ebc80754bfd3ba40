using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Base of the line/bar/column charts: adds the chart style and scales the Y axis from the
    /// measured and target values of its chart view model through AxisProp.YAxisLogic.
    /// </summary>
    public abstract class BaseLineChartWindow : BaseChartWindow, IBaseLineChartWindow, IHasChartStyle
    {
        private ChartStyleProperty _ChartStyleProp;
        public ChartStyleProperty ChartStyleProp { get { return _ChartStyleProp; } }

        public BaseLineChartWindow(ChildWindowBaseVM newContext, ChildWindowTypes windowType, DataHistoryReportPageBase parent,
            AxisProperty axisProp, ChildWindowSaved restoreData, ChartSubType[] chartSubTypes, params RunType[] chartRunTypes)
            : base(newContext, windowType, parent, restoreData, axisProp, chartSubTypes, chartRunTypes)
        {
            _Properties.Add(ChartStyleProp);
        }

        /// <summary>
        /// The chart view model reads ChartStyleProp while it is built, so the style is made first.
        /// </summary>
        protected sealed override BaseChartVM GetChartVMObj()
        {
            if (_ChartStyleProp == null)
            {
                _ChartStyleProp = new ChartStyleProperty(new ChartStyle[] { ChartStyle.LINE, ChartStyle.BAR, ChartStyle.COLUMN }, RestoreSource);
            }
            return GetLineChartVM() as BaseChartVM;
        }

        protected abstract IBarLineColumnVM GetLineChartVM();

        /// <summary>
        /// Feeds the dependent range of the chart (measured and target values) to the Y axis logic,
        /// which recommends the limits.
        /// </summary>
        protected override void SetScale()
        {
            if (CurrentChartVM != null && AxisProp.YAxisLogic != null)
            {
                double min, max;
                CurrentChartVM.GetDependentMinMax(out min, out max, true);
                AxisProp.YAxisLogic.SetMeasuredMinMax(min, max);
            }
        }
    }
}
