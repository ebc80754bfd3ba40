/*
 * Chart window for the luminance of gamut measurements, whose Y axis depends on whether an
 * absolute or a relative reference is selected. The constructor restores the saved reference
 * choice, subscribes to its changes and registers it with the window's properties. Both the
 * constructor and the change handler pick the axis logic and then rescale. GamutLuminanceVM
 * supplies the chart data.
 */
namespace CalMAN_Workflow
{
    using System.Linq;
    using System.Windows;

    using CalAppPlatform;
    using CalBinding;
    using Cal.CalIO;

    public class GamutLuminanceWindow : BaseLineChartWindow
    {
        public AbsoluteRelProperty AbsoluteRelProp { get { return _AbsoluteRelProp; } }
        private readonly AbsoluteRelProperty _AbsoluteRelProp = new AbsoluteRelProperty(null);

        public GamutLuminanceWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext,
                    ChildWindowTypes.GAMUT_LUMINANCE,
                    parent,
                    new AxisProperty(false, true, new TargetZeroAxis(1.0)),
                    restoreData,
                    new ChartSubType[] { ChartSubType.Undefined },
                    new RunType[] { RunType.Color, RunType.Gamma, RunType.Color_HSV, RunType.DEMO3, RunType.ColorChecker }
            )
        {
            // The choice is restored before the handler is attached, so a change raised by the
            // restore is not handled; the constructor chooses the axis directly below instead.
            AbsoluteRelProp.RestoreData(restoreData);
            AbsoluteRelProp.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(AbsoluteRelProp_PropertyChanged);
            _Properties.Add(AbsoluteRelProp);

            ChartTitle = Localizer.LOC(@"GAMUT_LUMINANCE");

            if (AbsoluteRelProp.SelectedRefType == Reference.Absolute)
            {
                AxisProp.YAxisLogic = new ZeroRootedAxis(1d);
            }
            else
                AxisProp.YAxisLogic = new TargetZeroAxis();
            SetScale();
        }

        protected override string GetTitleOnSubTypeChange(ChartSubType newSubType)
        {
            return Localizer.LOC(@"GAMUT_LUMINANCE");
        }

        protected override IBarLineColumnVM GetLineChartVM()
        {
            return new GamutLuminanceVM(this, childWindowContext);
        }

        void AbsoluteRelProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only SelectedRefType changes rebuild the axis; other notifications from the property
            // are ignored.
            if (e.PropertyName == @"SelectedRefType")
            {
                if (AbsoluteRelProp.SelectedRefType == Reference.Absolute)
                {
                    AxisProp.YAxisLogic = new ZeroRootedAxis(1d);
                }
                else
                    AxisProp.YAxisLogic = new TargetZeroAxis();
                SetScale();
            }
        }

        protected double ConvertToYn(double Y_abs, MeasureDataPoint dataPoint)
        {
            // Treats Y_abs as a percentage deviation from the target luminance. Example: Y_abs = 5
            // with Target_Yn = 0.2 gives 1.05 × 0.2 = 0.21, and Y_abs = -100 gives 0.
            return (Y_abs / 100.0 + 1) * dataPoint.Target_Yn;
        }

        private void SetMinMaxAbsolute(ref double min, ref double max)
        {
            MeasureCollection mc = childWindowContext.ChildCalContext.Data.GamutData.Measurements;
            // With single-point display on, the range collapses to the current single measurement,
            // which must be a GamutMeasureDataPoint or the cast throws. Otherwise the range spans
            // all gamut measurements, and Min or Max throws on an empty collection.
            if (SinglePoint.EffectiveCheck)
            {
                GamutMeasureDataPoint single = (GamutMeasureDataPoint)(childWindowContext.ChildCalContext.Data.GamutData.CurrentSingleMeasure);
                min = single.Y_Absolute;
                max = single.Y_Absolute;
            }
            else
            {
                min = mc.Min(MeasureDataPoint => MeasureDataPoint.Y_Absolute);
                max = mc.Max(MeasureDataPoint => MeasureDataPoint.Y_Absolute);
            }
        }
    }
}
