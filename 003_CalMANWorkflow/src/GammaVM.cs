/*
 * Builds the series bindings for a gamma chart: measured values from the gray-scale data and, for
 * some sub-types, one target curve. The owning window's chart style, single-point and breakout
 * settings choose which data paths and series are bound. The selected sub-type picks the plotted
 * property through lambda expressions over MeasureDataPoint. Each lambda is paired with a string
 * path to the data collection and the x property name "UnitStimulusPercent". The constructor
 * subscribes to the breakout option and fills both measured and target bindings, and
 * DisposeManaged removes that subscription.
 */
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public class GammaVM : BaseChartVM,IBarLineColumnVM
    {
        #region Presenter Properties

        /// <summary>
        /// Casts with "as", so the result is null when the chart window is not a
        /// BaseLineChartWindow; the chart-style lookups below assume it is one.
        /// </summary>
        public IBaseLineChartWindow LineChartWindow
        {
            get { return ChartWindow as BaseLineChartWindow; }
        }

        public GammaWindow WindowData
        {
            get { return ChartWindow as GammaWindow; }
        }

        #endregion

        public GammaVM(GammaWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            // The subscription is made before the first build so later breakout toggles reach
            // SetMeasured; each Set call replaces its whole list of bindings rather than adding to
            // it.
            WindowData.Breakout.PropertyChanged += Breakout_PropertyChanged;
            SetMeasured();
            SetTargets();
        }

        /// <summary>
        /// Only EffectiveCheck changes matter, and only the measured series are rebuilt because
        /// target bindings do not depend on breakout.
        /// </summary>
        void Breakout_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
                SetMeasured();
        }

        protected override AxisType GetXAxisType()
        {
            bool isSinglePt = WindowData.SinglePoint.EffectiveCheck;
            ChartStyle selectedStyle = LineChartWindow.ChartStyleProp.SelectedChartStyle;


            // Example: BAR style with single point off still gives a Category axis; Range is
            // chosen only for LINE style with single point off.
            if (isSinglePt || (selectedStyle != ChartStyle.LINE))
                return AxisType.Category;
            else
                return AxisType.Range;

        }
        public override void SetTargets()
        {
            string indepPath = "";
            Expression<Func<MeasureDataPoint, double>> targetDepPath = null;
            string chartIndep = "UnitStimulusPercent";
            bool isSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            ChartStyle targetStyle = ChartStyle.LINE;


            // PQ_Diff and any unlisted sub-type leave the target path null, which later yields an
            // empty target list.
            switch (WindowData.SubTypeProps.SelectedSubType)
            {
                case ChartSubType.POINT:
                    targetDepPath = point => point.Target_GammaPoint;
                    break;
                case ChartSubType.ABSOLUTE_POINT:
                    targetDepPath = point => point.Target_GammaAbsolute;
                    break;
                case ChartSubType.GammChart_PQ:
                    targetDepPath = point => point.Target_PQ;
                    break;
                case ChartSubType.PQ_Diff:
                default:
                    targetDepPath = null;
                    break;
            }

            // Under LINE style the target is bound to the luminance target collection; other
            // styles reuse the run-type data path that the measured series use.
            if (LineChartWindow.ChartStyleProp.SelectedChartStyle == ChartStyle.LINE)
                indepPath = "ChildCalContext.Data.GrayScaleData.Measurements.LuminanceTargetCollection";
            else
                indepPath = GetRunTypeDataPath(isSinglePoint);

            var refCol = (((CalDataSet)ChildWindowContext.ChildCalContext.Data.GrayScaleData).Measurements as LuminanceRampCollection).LuminanceTargetCollection;
            // Net result: POINT, ABSOLUTE_POINT or GammChart_PQ under any style except BAR give
            // one yellow series drawn as LINE (targetStyle never changes). BAR style or PQ_Diff
            // give an empty list.
            if (targetDepPath != null)
            {
                if (LineChartWindow.ChartStyleProp.SelectedChartStyle == ChartStyle.BAR)
                {
                    TargetBindings = new List<SeriesBindingInfo>();
                }
                else
                {
                    TargetBindings = new List<SeriesBindingInfo>()
                    {
                        new SeriesBindingInfo(ChildWindowContext, indepPath, chartIndep ,targetDepPath, new UniformSeriesColor(Color.Yellow)){SeriesDisplayType = targetStyle},
                    };
                }
            }
            else
                TargetBindings = new List<SeriesBindingInfo>();
        }

        public override void SetMeasured()
        {
            string indepPath = "";
            Expression<Func<MeasureDataPoint, double>> depPath = null;
            string chartIndep = "UnitStimulusPercent";
            bool isSinglePoint = WindowData.SinglePoint.EffectiveCheck;

            // Measured series always use the run-type path, whatever the chart style, unlike the
            // LINE-style target above.
            indepPath = GetRunTypeDataPath(isSinglePoint);

            Expression<Func<MeasureDataPoint, double>> redDepPath = null, greenDepPath = null, blueDepPath = null;
            // All four paths are filled in one switch so the breakout and non-breakout branches
            // below read the same sub-type choice.
            PopulateGammaDepPaths(ref depPath, ref redDepPath, ref greenDepPath, ref blueDepPath);

            // With breakout on, four series share one collection path: red, green and blue
            // channels, then the combined value in gray 150,150,150, all drawn in the selected
            // style.
            if (WindowData.Breakout.EffectiveCheck)
            {
                MeasuredBindings = new List<SeriesBindingInfo>()
                {
                    new SeriesBindingInfo(ChildWindowContext, indepPath, chartIndep ,redDepPath, new UniformSeriesColor(Color.Red)){SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle},
                    new SeriesBindingInfo(ChildWindowContext, indepPath, chartIndep ,greenDepPath, new UniformSeriesColor(Color.Green)){SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle},
                    new SeriesBindingInfo(ChildWindowContext, indepPath, chartIndep ,blueDepPath, new UniformSeriesColor(Color.Blue)){SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle},
                    new SeriesBindingInfo(ChildWindowContext, indepPath, chartIndep ,depPath, new UniformSeriesColor(Color.FromArgb(150,150,150))){SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle}
                };
            }
            else
            {
                // Without breakout only the combined value is bound; the colour argument is passed
                // as null and the series list is built by the run-type helper.
                MeasuredBindings = GetSeriesByRunType(ChildWindowContext, chartIndep, depPath, isSinglePoint, null, LineChartWindow.ChartStyleProp.SelectedChartStyle);
            }
        }


     
        /// <summary>
        /// PQ_Diff and any unlisted sub-type fall through to the PQ_Diff properties, so every
        /// output path is non-null after this call, unlike the target path in SetTargets.
        /// </summary>
        void PopulateGammaDepPaths(ref Expression<Func<MeasureDataPoint, double>> depPath, ref Expression<Func<MeasureDataPoint, double>> redDepPath, ref Expression<Func<MeasureDataPoint, double>> greenDepPath, ref Expression<Func<MeasureDataPoint, double>> blueDepPath)
        {
            switch (WindowData.SubTypeProps.SelectedSubType)
            {
                case ChartSubType.POINT:
                    depPath = point => point.GammaPoint;
                    redDepPath = point => point.GammaPointRed;
                    greenDepPath = point => point.GammaPointGreen;
                    blueDepPath = point => point.GammaPointBlue;
                    break;
                case ChartSubType.ABSOLUTE_POINT:
                    depPath = point => point.GammaAbsolute;
                    redDepPath = point => point.GammaPointAbsoluteRed;
                    greenDepPath = point => point.GammaPointAbsoluteGreen;
                    blueDepPath = point => point.GammaPointAbsoluteBlue;
                    break;
                case ChartSubType.GammChart_PQ:
                    depPath = point => point.PQ;
                    redDepPath = point => point.Red_PQ;
                    greenDepPath = point => point.Green_PQ;
                    blueDepPath = point => point.Blue_PQ;
                    break;
                case ChartSubType.PQ_Diff:
                default:
                    depPath = point => point.PQ_Diff;
                    redDepPath = point => point.Red_PQ_Diff;
                    greenDepPath = point => point.Green_PQ_Diff;
                    blueDepPath = point => point.Blue_PQ_Diff;
                    break;
            }
        }


        public int LogBase
        {
            get { return 10; }
        }



        protected override void DisposeManaged()
        {
            // Unsubscribing before the base disposal stops the breakout option from calling
            // SetMeasured on a disposed view model.
            WindowData.Breakout.PropertyChanged -= Breakout_PropertyChanged;
            base.DisposeManaged();
        }
    }




   
}
