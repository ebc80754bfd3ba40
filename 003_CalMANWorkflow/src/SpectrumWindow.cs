/*
 * Chart window for measured spectra, with the X range set to 360–830 and a zero-rooted Y axis. The
 * constructor restores axis and checkbox state, adds three checkboxes, and forces single-point
 * mode on while removing its checkbox. SetScale sets the Y maximum from the spectral readings of
 * the brightest measurement. SetScale runs again whenever the data cursor moves.
 */
namespace CalMAN_Workflow
{
    using System.Collections.Generic;
    using System.Linq;
    using CalAppPlatform;
    using Cal.CalIO;
    using CalBinding;

    public class SpectrumWindow : BaseChartWindow
    {
        /// <summary>
        /// Step-down values for the zero-rooted Y axis, spanning 50 down to 0.00001.
        /// </summary>
        protected static double[] stepVals = new double[]{50, 20, 15, 10, 5, 3, 1, 0.5, 0.3, 0.1, 0.05, 0.03, 0.01, 0.005, 0.003, 0.001, 0.0005, 0.0003, 0.0001, 0.00005, 0.00003, 0.00001};
        public CheckBoxProperty ShowBackground { get; private set; }
        public CheckBoxProperty ShowObserverCurve { get { return _ShowObserverCurve; } }
        public CheckBoxProperty ShowSPD_XYZ { get { return _ShowSPD_XYZ; } }

        private CheckBoxProperty _ShowObserverCurve = new CheckBoxProperty(CheckBoxTypes.OBSERVER_CURVES); 
        private CheckBoxProperty _ShowSPD_XYZ = new CheckBoxProperty(CheckBoxTypes.SPD_XYZ); 

        public SpectrumWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext,
                    ChildWindowTypes.SPECTRUM,
                    parent,
                    restoreData,
                    new AxisProperty(true, true, new ZeroRootedAxis(1d){StepDownValues = stepVals}),
                    new ChartSubType[]{ChartSubType.Undefined},
                    new RunType[]{RunType.ColorSweep, RunType.White, RunType.Color, RunType.Gamma, RunType.Color_HSV, RunType.ColorChecker, RunType.PointGamma, RunType.Resolve}
            )
        {
            AxisProp.X.MinMaxPair = new RangeAxisMinMaxPair(360, 830);
            AxisProp.CurrentMode = AxisMode.Auto;
            AxisProp.RestoreData(restoreData);
            ShowBackground = new CheckBoxProperty(CheckBoxTypes.BACKGROUND, restoreData);
            ShowObserverCurve.RestoreData(restoreData);
            ShowSPD_XYZ.RestoreData(restoreData);
            CheckBoxProps.CheckBoxes.Add(ShowBackground);
            CheckBoxProps.CheckBoxes.Add(ShowObserverCurve);
            CheckBoxProps.CheckBoxes.Add(ShowSPD_XYZ);
            // Single-point mode is forced on and its checkbox is removed, so this window offers no
            // checkbox to turn it off.
            SinglePoint.IsRequested = true;
            CheckBoxProps.CheckBoxes.Remove(SinglePoint);
            SetScale();
        }

        protected override string GetTitleOnSubTypeChange(ChartSubType newSubType)
        {
            return Localizer.LOC(@"SPECTRUM");
        }

        protected override BaseChartVM GetChartVMObj()
        {
            return new SpectrumVM(this, childWindowContext);
        }

        protected override void SetScale()
        {
            double maxUpperValue = 0.0;
            double maxY = 0.0;
            MeasureDataPoint foundMeasured = null;

            // Picks the measurement with the largest Y. Because maxY starts at 0, only a point
            // with Y above 0 can be chosen. Example: Y values 0.5, 2.0 and 1.2 select the second.
            foreach (MeasureDataPoint mdp in CurrentDataset.Measurements)
            {
                if (mdp.Y > maxY)
                {
                    maxY = mdp.Y;
                    foundMeasured = mdp;
                }
            }

            // The scale uses the peak intensity of that one spectrum, not the peak across all
            // spectra. With no such point it falls back to the current single measurement. Max
            // throws if the chosen readings are empty.
            if (foundMeasured != null)
            {
                maxUpperValue = foundMeasured.SpectralData.Readings.Max(waveData => waveData.Intensity);
            }
            else
            {
                maxUpperValue = CurrentDataset.CurrentSingleMeasure.SpectralData.Readings.Max(waveData => waveData.Intensity);
            }
            (AxisProp.YAxisLogic as ZeroRootedAxis).SetMeasuredMinMax(0d,maxUpperValue);
        }

        protected override void DataCursorMoved(object sender, PatternCursorEventArgs e)
        {
                // Rescales on each cursor move, because the fallback path reads the current single
                // measurement.
                SetScale();
        }
    }
}
