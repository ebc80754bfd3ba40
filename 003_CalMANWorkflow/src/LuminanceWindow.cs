/*
 * Chart window for the luminance of white, gamma, point-gamma and related runs. Four checkboxes
 * are restored from saved state and added to the window. UseLog and NormalizeY together choose the
 * Y axis logic through SetAxisType, which then rescales. The Breakout checkbox is enabled only
 * while the current run type is White. LuminanceVM supplies the chart data.
 */
namespace CalMAN_Workflow
{
    using System.Windows;

    using CalAppPlatform;
    using Cal.CalIO;

    using Binding = CalBinding.Binding;
    using SimpleDependencyProperty = CalBinding.SimpleDependencyProperty;
    using BindingOperations = CalBinding.BindingOperations;
    using ISimpleValueConverter = CalBinding.ISimpleValueConverter;

    public class LuminanceWindow : BaseLineChartWindow
    {
        public CheckBoxProperty Breakout { get { return _Breakout; } }
        private readonly CheckBoxProperty _Breakout = new CheckBoxProperty(CheckBoxTypes.BREAKOUT);

        public CheckBoxProperty UseLog { get { return _UseLog; } }
        private readonly CheckBoxProperty _UseLog = new CheckBoxProperty(CheckBoxTypes.USE_LOG_SCALE) { IsRequested = false };

        public CheckBoxProperty NormalizeY { get { return _NormalizeY; } }
        private readonly CheckBoxProperty _NormalizeY = new CheckBoxProperty(CheckBoxTypes.NORMALIZE_Y) { IsRequested = true };

        public CheckBoxProperty ShowTarget { get { return _ShowTarget; } }
        private readonly CheckBoxProperty _ShowTarget = new CheckBoxProperty(CheckBoxTypes.SHOW_TARGETS) { IsRequested = true };

        public LuminanceWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext,
                    ChildWindowTypes.LUMINANCE,
                    parent,
                    new AxisProperty(true, true, new AutoRangeAxis()),
                    restoreData,
                    new ChartSubType[] { ChartSubType.Undefined },
                    new RunType[] { RunType.White,RunType.Gamma, RunType.PointGamma, RunType.DEMO3, RunType.Resolve }
            )
        {
            Breakout.RestoreData(restoreData);
            NormalizeY.RestoreData(restoreData);
            UseLog.RestoreData(restoreData);
            ShowTarget.RestoreData(restoreData);

            CheckBoxProps.CheckBoxes.Add(Breakout);
            CheckBoxProps.CheckBoxes.Add(NormalizeY);
            CheckBoxProps.CheckBoxes.Add(UseLog);
            CheckBoxProps.CheckBoxes.Add(ShowTarget);
            // Run-type changes only toggle Breakout, because the axis logic does not depend on the
            // run type. NormalizeY and UseLog share one handler because either of them can change
            // the axis.
            RunTypeProp.PropertyChanged += RunTypeProp_PropertyChanged;
            NormalizeY.PropertyChanged += AxisTypeUpdated;
            UseLog.PropertyChanged += AxisTypeUpdated;

            ChartTitle = Localizer.LOC(ChildWindowTypes.LUMINANCE.ToString());
            Breakout.IsBoxEnabled = RunTypeProp.CurrentRunType == RunType.White;

            SetAxisType();
            Breakout.IsBoxEnabled = RunTypeProp.CurrentRunType == RunType.White;
        }

        void RunTypeProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Breakout.IsBoxEnabled = RunTypeProp.CurrentRunType == RunType.White;
        }

        /// <summary>
        /// Reacts only to EffectiveCheck, so other notifications from the two checkboxes leave the
        /// axis alone.
        /// </summary>
        void AxisTypeUpdated(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == @"EffectiveCheck")
            {
                SetAxisType();
            }
        }

        protected override IBarLineColumnVM GetLineChartVM()
        {
            return new LuminanceVM(this, childWindowContext);
        }

        private void SetAxisType()
        {
            // The log scale uses a base-10 auto range, built with 0.00001 when Y is normalized and
            // 0.001 otherwise. The linear scale uses a zero-rooted axis whose step-down list runs
            // from 0.1 to 50000.
            if (UseLog.EffectiveCheck)
            {
                if (NormalizeY.EffectiveCheck)
                {
                    AxisProp.YAxisLogic = new AutoBase10RangeAxis(0.00001);
                }
                else
                {
                    AxisProp.YAxisLogic = new AutoBase10RangeAxis(0.001);
                }
            }
            else
            {
                AxisProp.YAxisLogic = new ZeroRootedAxis(1) { StepDownValues = new double[] { 0.1, 0.5, 1.0, 1.5, 3, 5, 10, 50, 100, 250, 500, 1000, 5000, 10000, 50000 } };
            }
            // Rescales right after each change of axis logic, both at construction and on checkbox
            // changes.
            SetScale();
        }

        /// <summary>
        /// Maps the dependent path of an edited chart value to a point-gamma luminance type and
        /// takes the new value as the target. A path not listed leaves PointGamma with a NaN
        /// target, so a caller can detect that no path matched by checking for NaN.
        /// </summary>
        private static void GetPointGammaChartAdjustments(ChartValueChangedEventArgs e, out LuminanceTypes adjType, out double target_PointGamma)
        {
            // The defaults are set first so both out parameters are assigned on every path, as C#
            // requires.
            adjType = LuminanceTypes.PointGamma;
            target_PointGamma = double.NaN;

            switch (e.DependentPathName)
            {
                case @"GammaPoint":
                    adjType = LuminanceTypes.PointGamma;
                    target_PointGamma = e.NewDependentValue;
                    break;
                case @"GammaPointRed":
                    adjType = LuminanceTypes.PointGammaRed;
                    target_PointGamma = e.NewDependentValue;
                    break;
                case @"GammaPointGreen":
                    adjType = LuminanceTypes.PointGammaGreen;
                    target_PointGamma = e.NewDependentValue;
                    break;
                case @"GammaPointBlue":
                    adjType = LuminanceTypes.PointGammaBlue;
                    target_PointGamma = e.NewDependentValue;
                    break;
            }
        }
    }
}
