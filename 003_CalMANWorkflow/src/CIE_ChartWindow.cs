/*
 * Plots measurements on a CIE chromaticity chart in xy, uv or ab coordinates, with a fixed-axis
 * property and four option check boxes. The constructor restores each check box from the saved
 * window data, registers it, subscribes to axis-mode changes, sets the title for the selected
 * sub-type and applies the first scale. SetScale either resets the chart view's zoom (Fixed mode,
 * or no current measurement) or zooms around the current measurement's target in the selected
 * coordinates. Cursor moves and data changes rescale only in Auto mode, and gamut updates ask the
 * chart view for a new background.
 */
using System;
using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    public class CIE_ChartWindow: BaseChartWindow
    {
        /// <summary>
        /// Assigned only by GetChartVMObj; SetScale and GamutUpdated dereference it, so it must be
        /// assigned before either runs, including the SetScale call at the end of the constructor.
        /// </summary>
        public CIEChartVM GamutChartVM { get; private set; }

        private readonly CheckBoxProperty _GridLines = new CheckBoxProperty(CheckBoxTypes.GRIDLINES);
        public CheckBoxProperty GridLines
        {
            get { return _GridLines; }
        }

        public readonly CheckBoxProperty _CIEBackground = new CheckBoxProperty(CheckBoxTypes.BACKGROUND);
        public CheckBoxProperty CIEBackground
        {
            get { return _CIEBackground; }
        }

        private readonly CheckBoxProperty _Outline = new CheckBoxProperty(CheckBoxTypes.GAMUT_OUTLINE);
        public CheckBoxProperty Outline
        {
            get { return _Outline; }
        }

        private readonly CheckBoxProperty _Blackbody = new CheckBoxProperty(CheckBoxTypes.BLACKBODY_CURVE);
        public CheckBoxProperty Blackbody
        {
            get { return _Blackbody; }
        }

        public CIE_ChartWindow(ChildWindowBaseVM newContext, DataHistoryReportPageBase parent, ChildWindowSaved restoreData)
            : base(newContext, ChildWindowTypes.GAMUT_CIE, parent, restoreData, new AxisProperty(true, true, new FixedAxis()),
            new ChartSubType[] { ChartSubType.XY, ChartSubType.UV, ChartSubType.AB },
            new RunType[] { RunType.Uniformity, RunType.GrayScale, RunType.Color, RunType.Saturation, RunType.Luminance, RunType.MeasuredUniformity, RunType.DisplayUniformity, RunType.MeasuredGrayscale })
        {
            // Each box takes its saved state before it joins the shared CheckBoxProps list, so it
            // is shown with the restored value.
            GridLines.RestoreData(restoreData);
            CheckBoxProps.CheckBoxes.Add(GridLines);

            CIEBackground.RestoreData(restoreData);
            CheckBoxProps.CheckBoxes.Add(CIEBackground);

            Outline.RestoreData(restoreData);
            CheckBoxProps.CheckBoxes.Add(Outline);

            Blackbody.RestoreData(restoreData);
            CheckBoxProps.CheckBoxes.Add(Blackbody);

            // Lets a switch between Fixed and Auto axis modes rescale at once rather than waiting
            // for the next data or cursor event.
            AxisProp.PropertyChanged += AxisProp_PropertyChanged;

            ChartTitle = GetTitleOnSubTypeChange(SubTypeProps.SelectedSubType);

            SetScale();
        }

        /// <summary>
        /// Maps the sub-type to a localized title; any sub-type other than UV, XY or AB gets an
        /// empty title.
        /// </summary>
        protected override string GetTitleOnSubTypeChange(ChartSubType newSubType)
        {
            if (newSubType == ChartSubType.UV)
                return Localizer.LOC("CIE_UV");
            else if (newSubType == ChartSubType.XY)
                return Localizer.LOC("CIE_XY");
            else if (newSubType == ChartSubType.AB)
                return Localizer.LOC("CIE_AB");
            else
                return "";
        }

        private void AxisProp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only CurrentMode changes matter here; every other axis property change is ignored.
            if (e.PropertyName == "CurrentMode")
                SetScale(); 
        }

        private void AutoZoom_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
                SetScale();
        }

        public override void RestoreChildWindow2(ChildWindowSaved restoreData)
        {
            // The base restore runs first, then the local check boxes are restored on top of it.
            base.RestoreChildWindow2(restoreData);
            RestoreLocalData(restoreData);
        }

        private void RestoreLocalData(ChildWindowSaved restoreData)
        {
            // InRestore is raised for the length of the restore and cleared after it; a null
            // restoreData leaves the boxes as they are.
            InRestore = true;
            if (restoreData != null)
            {
                CIEBackground.RestoreData(restoreData);
                Outline.RestoreData(restoreData);
                Blackbody.RestoreData(restoreData);
            }
            InRestore = false;
        }

        protected override BaseChartVM GetChartVMObj()
        {
            //Not Really a Gamut, but we are using the same ChartVM class.
            GamutChartVM = new CIEChartVM(this, childWindowContext);
            return GamutChartVM;
        }

        protected override void DataCursorMoved(object sender, PatternCursorEventArgs e)
        {
            // In Auto mode the zoom follows the measurement under the cursor; Fixed mode keeps the
            // current view.
            if (AxisProp.CurrentMode == AxisMode.Auto)
                SetScale();
        }

        protected override void GamutUpdated(object sender, EventArgs e)
        {
            base.GamutUpdated(sender, e);

            // The base handling runs first, then the chart view is asked for a new background that
            // matches the changed gamut.
            GamutChartVM.OnNewBackgroundRequest();
        }

        protected override void DataChanged(object sender, EventArgs e)
        {
            if (AxisProp.CurrentMode == AxisMode.Auto)
                SetScale();
        }

        /// <summary>
        /// Fixed mode and Auto mode with no current measurement both reset the zoom; Auto mode with
        /// a measurement centres on its target. The switch has no default, so any other axis mode
        /// leaves the zoom unchanged.
        /// </summary>
        protected override void SetScale()
        {
            AxisMode CurrMode = AxisProp.CurrentMode;
            switch (CurrMode)
            {
                case AxisMode.Fixed:
                    GamutChartVM.ResetZoom();
                    break;
                case AxisMode.Auto:
                    // The third SetZoom argument starts from a per-space floor and grows so the
                    // measured point fits beside the target with a margin. Example in xy: floor
                    // 0.025, target x 0.3127 and measured x 0.3300 give 0.0173 + 0.005 = 0.0223,
                    // so the floor stays; a y gap of 0.03 gives 0.035, which replaces it.
                    double min;
                    // A null result means there is no single measurement to centre on, so the else
                    // branch resets the zoom.
                    MeasureDataPoint singleMeasure = CurrentDataset.GetCurrentSingleMeasure();
                    if (singleMeasure != null)
                    {

                        CIEInfo currView;
                        double tgt_a;
                        double tgt_b;
                        switch (SubTypeProps.SelectedSubType)
                        {
                            case ChartSubType.AB:
                                // The ab space uses a larger floor (5.0) and margin (1.0) than the
                                // 0.025 and 0.005 used for uv and xy.
                                min = 5.0;
                                currView = new CIEInfo(CIEtypes_3D.ab);
                                tgt_a = singleMeasure.Target_a;
                                tgt_b = singleMeasure.Target_b;
                                // When the measurement is not set, the zoom centres on the target
                                // at the floor size only.
                                if (singleMeasure.IsSet)
                                {
                                    double tempMax = Math.Abs(singleMeasure.Target_a - singleMeasure.a) + 1.0;
                                    if (tempMax > min)
                                        min = tempMax;
                                    tempMax = Math.Abs(singleMeasure.Target_b - singleMeasure.b) + 1.0;
                                    if (tempMax > min)
                                        min = tempMax;
                                }
                                break;
                            case ChartSubType.UV:
                                min = 0.025;
                                currView = new CIEInfo(CIEtypes_3D.uv);
                                tgt_a = singleMeasure.Target_u;
                                tgt_b = singleMeasure.Target_v;
                                if (singleMeasure.IsSet)
                                {
                                    double tempMax = Math.Abs(singleMeasure.Target_u - singleMeasure.u) + 0.005;
                                    if (tempMax > min)
                                        min = tempMax;
                                    tempMax = Math.Abs(singleMeasure.Target_v - singleMeasure.v) + 0.005;
                                    if (tempMax > min)
                                        min = tempMax;
                                }
                                break;
                            case ChartSubType.XY:
                            // Any sub-type other than AB or UV falls through to xy coordinates.
                            default:
                                min = 0.025;
                                currView = new CIEInfo(CIEtypes_3D.xy);
                                tgt_a = singleMeasure.Target_x;
                                tgt_b = singleMeasure.Target_y;
                                if (singleMeasure.IsSet)
                                {
                                    double tempMax = Math.Abs(singleMeasure.Target_x - singleMeasure.x) + 0.005;
                                    if (tempMax > min)
                                        min = tempMax;
                                    tempMax = Math.Abs(singleMeasure.Target_y - singleMeasure.y) + 0.005;
                                    if (tempMax > min)
                                        min = tempMax;
                                }
                                break;
                        }

                        GamutChartVM.SetZoom(tgt_a, tgt_b, min);
                    }
                    else
                        GamutChartVM.ResetZoom();
                    break;
            }
        }

        public CalGamut Gamut
        {
            get
            {
                // Read from the child context's options on every access; the window does not store
                // it.
                return childWindowContext.ChildCalContext.Options.GamutCoordinates;
            }
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            // The chart view model is disposed after the base cleanup, and only if one exists.
            CurrentChartVM?.Dispose();
        }
    }
}
