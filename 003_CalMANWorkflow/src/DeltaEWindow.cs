/*
 * Line chart window for delta E error, offering nine error-metric sub-types and three option check
 * boxes. The constructor sets defaults, restores the boxes and axis from saved data, subscribes to
 * changes, registers the boxes and sets the first scale. A change to EffectiveCheck on the signed
 * box, the base SinglePoint box or the luminance-error box calls SetScale. SetScale picks the
 * Y-axis logic from the signed box and then defers to the base scaling.
 */
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class DeltaEWindow: BaseLineChartWindow
    {
        public CheckBoxProperty SignedDeBox { get { return _SignedDeBox; } }
        private CheckBoxProperty _SignedDeBox = new CheckBoxProperty(CheckBoxTypes.SHOWSIGNED_dE);
        public CheckBoxProperty ShowColoredLines { get { return _ShowColoredLines; } }
        public CheckBoxProperty _ShowColoredLines = new CheckBoxProperty(CheckBoxTypes.SHOWTARGETLINES);
        public CheckBoxProperty IncludeLuminanceError { get { return _IncludeLuminanceError; } }
        /// <summary>
        /// Requested at creation, so luminance error is included unless saved data says otherwise.
        /// </summary>
        public CheckBoxProperty _IncludeLuminanceError = new CheckBoxProperty(CheckBoxTypes.INCLUDE_LUMINANCE_ERROR) { IsRequested = true };

        public DeltaEWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved saveData)
            : base(newContext, ChildWindowTypes.DELTAE, parent, 
            new AxisProperty(false, true, new ZeroRootedAxis(15.0) { StepDownValues = new double[4] { 15.0, 10.0, 5.0, 3.0 }, IncrementsAboveMax = 5.0 }), saveData,
            new ChartSubType[] { ChartSubType.DE2000, ChartSubType.DE1994, ChartSubType.DE1976_LAB, ChartSubType.DE1976, ChartSubType.DEUV, ChartSubType.MAX, ChartSubType.DELTAL, ChartSubType.DELTAC, ChartSubType.DELTAH },
            new RunType[] { RunType.Uniformity, RunType.Saturation, RunType.Color, RunType.GrayScale, RunType.Luminance, RunType.MeasuredUniformity, RunType.DisplayUniformity, RunType.MeasuredGrayscale })
        {
            // Colored target lines default to off before the restore, so only saved data can turn
            // them on.
            ShowColoredLines.IsRequested = false;
            ShowColoredLines.RestoreData(saveData);
            SignedDeBox.RestoreData(saveData);
            IncludeLuminanceError.RestoreData(saveData);
            SignedDeBox.PropertyChanged += SignedDeBox_PropertyChanged;
            SinglePoint.PropertyChanged += SinglePoint_PropertyChanged;
            IncludeLuminanceError.PropertyChanged += IncludeLuminanceError_PropertyChanged;

            CheckBoxProps.CheckBoxes.Add(ShowColoredLines);
            CheckBoxProps.CheckBoxes.Add(IncludeLuminanceError);
            CheckBoxProps.CheckBoxes.Add(SignedDeBox);

            // The axis is restored after the check boxes and before the first SetScale, which then
            // replaces YAxisLogic.
            AxisProp.RestoreData(saveData);

            SetScale();
        }

        private void IncludeLuminanceError_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
                SetScale();
        }

        private void SignedDeBox_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
                SetScale();
        }

        protected override IBarLineColumnVM GetLineChartVM()
        {
            return new DeltaEVM(this, childWindowContext);
        }

        private void SinglePoint_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
                SetScale();
        }

        /// <summary>
        /// A new axis object is built on every call, so no state is kept from the previous axis
        /// logic. A signed dE can be negative, so it uses a target-at-zero axis; an unsigned dE
        /// uses a zero-rooted axis with the same settings as the constructor.
        /// </summary>
        protected override void SetScale()
        {
            if (SignedDeBox.EffectiveCheck)
                AxisProp.YAxisLogic = new TargetZeroAxis(15.0);
            else
                AxisProp.YAxisLogic = new ZeroRootedAxis(15.0) { StepDownValues = new double[4] { 15.0, 10.0, 5.0, 3.0 }, IncrementsAboveMax = 5.0 };

            base.SetScale();
        }
    }
}
