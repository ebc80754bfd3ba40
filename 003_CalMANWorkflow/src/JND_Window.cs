/*
 * Chart window for JND-based plots of white and gamma runs, offering four subtypes whose Y axis
 * logic differs. A subtype change enables the coloured-lines checkbox only for DE_JND, and a
 * change of the single-point check rebuilds the scale. SetScale picks the axis for the current
 * subtype and then hands over to the base class.
 */
namespace CalMAN_Workflow
{
    using CalAppPlatform;
    using CalBinding;
    using Cal.CalIO;

    public class JND_Window : BaseLineChartWindow
    {
        public CheckBoxProperty ShowColoredLines
        {
            get { return _ShowColoredLines; }
        }
        public CheckBoxProperty _ShowColoredLines = new CheckBoxProperty(CheckBoxTypes.SHOWTARGETLINES) { IsRequested = true };

        public JND_Window(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved saveData)
            : base(newContext,
                    ChildWindowTypes.JND,
                    parent,
                    new AxisProperty(false, true, new ZeroRootedAxis(15) { StepDownValues = new double[] { 15, 10, 5, 3 }, IncrementsAboveMax = 5 }),
                    saveData,
                    new ChartSubType[] { ChartSubType.D_GSDF, ChartSubType.JND_DDL, ChartSubType.DE_JND, ChartSubType.JND },
                    new RunType[] { RunType.White, RunType.Gamma }
            )
        {
            // The handlers are attached before the SetScale call, so later subtype and
            // single-point changes are tracked. The checkbox is added to CheckBoxProps with the
            // window's other checkboxes.
            SubTypeProps.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SubTypeProps_PropertyChanged);
            ShowColoredLines.IsRequested = true;
            ShowColoredLines.RestoreData(saveData);
            SetColoredLinesEnabled();
            SinglePoint.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(SinglePoint_PropertyChanged);
            CheckBoxProps.CheckBoxes.Add(ShowColoredLines);
            AxisProp.RestoreData(saveData);
            SetScale();
        }

        void SubTypeProps_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == @"SelectedSubType")
            {
                SetColoredLinesEnabled();
            }
        }

        private void SetColoredLinesEnabled()
        {
            // Enabled only for DE_JND; for every other subtype the checkbox stays in the list but
            // is disabled.
            ShowColoredLines.IsBoxEnabled = SubTypeProps.SelectedSubType == ChartSubType.DE_JND;
        }

        void SignedDeBox_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == @"EffectiveCheck")
            {
                SetScale();
            }
        }


        protected override IBarLineColumnVM GetLineChartVM()
        {
            return new JND_VM(this, childWindowContext);
        }

        void SinglePoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only EffectiveCheck changes trigger a rescale; other notifications from SinglePoint
            // are ignored.
            if (e.PropertyName == @"EffectiveCheck")
            {
                SetScale();
            }
        }

        protected override void SetScale()
        {
            // Each subtype gets its own axis logic: a target-zero axis for DE_JND, a base-10 auto
            // range for D_GSDF, and a zero-rooted axis with its own step-down list for JND_DDL.
            // All remaining subtypes, including JND, get an auto range.
            if (SubTypeProps.SelectedSubType == ChartSubType.DE_JND)
            {
                AxisProp.YAxisLogic = new TargetZeroAxis(15);
            }
            else if (SubTypeProps.SelectedSubType == ChartSubType.D_GSDF)
            {
                AxisProp.YAxisLogic = new AutoBase10RangeAxis(0.001d);
            }
            else if (SubTypeProps.SelectedSubType == ChartSubType.JND_DDL)
            {
                AxisProp.YAxisLogic = new ZeroRootedAxis(4) { StepDownValues = new double[] { 20, 12, 8, 4 }, IncrementsAboveMax = 10 };
            }
            else
            {
                double min, max;
                CurrentChartVM.GetDependentMinMax(out min, out max, true);
                AxisProp.YAxisLogic = new AutoRangeAxis();
            }
            // Runs after YAxisLogic is replaced, so the base scaling works with the logic for the
            // current subtype.
            base.SetScale();
        }
    }
}
