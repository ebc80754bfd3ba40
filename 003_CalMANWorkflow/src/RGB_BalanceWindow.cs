/*
 * Chart window for the RGB balance (grayscale) of most run types, whose Y axis follows the
 * absolute/relative reference choice. The constructor restores that choice, subscribes to its
 * changes and registers it with the window's properties. SetAxisLogic picks the axis and rescales,
 * both at start-up and on each SelectedRefType change. RGB_BalanceVM supplies the chart data.
 */
namespace CalMAN_Workflow
{
    using CalAppPlatform;
    using CalBinding;
    using Cal.CalIO;

    public class RGB_BalanceWindow : BaseLineChartWindow
    {
        public AbsoluteRelProperty AbsoluteRelProp { get { return _AbsoluteRelProp; } }
        private readonly AbsoluteRelProperty _AbsoluteRelProp = new AbsoluteRelProperty(null);

        public RGB_BalanceWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext,
                    ChildWindowTypes.GRAYSCALE,
                    parent,
                    new AxisProperty(false, true, new TargetZeroAxis()),
                    restoreData,
                    new ChartSubType[] { ChartSubType.Undefined },
                    new RunType[] { RunType.White, RunType.Color, RunType.Gamma, RunType.Color_HSV, RunType.PointGamma, RunType.ColorChecker, RunType.DEMO3, RunType.Resolve }
            )
        {
            // The choice is restored before the handler is attached, so the initial axis comes
            // from the SetAxisLogic call below rather than from a change notification.
            AbsoluteRelProp.RestoreData(restoreData);
            AbsoluteRelProp.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(AbsoluteRelProp_PropertyChanged);
            _Properties.Add(AbsoluteRelProp);

            ChartTitle = Localizer.LOC(@"GRAYSCALE");
            SetAxisLogic();
        }

        void AbsoluteRelProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == @"SelectedRefType")
            {
                SetAxisLogic();
            }
        }

        private void SetAxisLogic()
        {
            // Absolute mode uses a target-100 axis held at a minimum of 0. Relative mode uses a
            // target-zero axis built with the value 30.
            if (AbsoluteRelProp.SelectedRefType == Reference.Absolute)
            {
                AxisProp.YAxisLogic = new Target100Axis() { AbsoluteMin = 0 };
            }
            else
            {
                AxisProp.YAxisLogic = new TargetZeroAxis(30);
            }
            SetScale();
        }


        protected override IBarLineColumnVM GetLineChartVM()
        {
            return new RGB_BalanceVM(this, childWindowContext);
        }

        protected void chart_ValueChanged(object sender, ChartValueChangedEventArgs e)
        {
        }
    }
}
