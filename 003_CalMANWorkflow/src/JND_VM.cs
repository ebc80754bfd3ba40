/*
 * Builds the series for a JND chart from luminance measurements. The sub-type chooses among JND,
 * signed dE JND, delta GSDF and average JND per DDL values, and the reference curves drawn with
 * them. The constructor hooks the coloured-lines option, which toggles two green trend lines, and
 * fills the trend lines and measured series. A sub-type change also switches the Y axis to log for
 * D_GSDF and to range otherwise. GetTargetBinding serves both measured and target code and picks
 * the data collection path from the chart style and sub-type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Cal.CalIO;
using System.Linq.Expressions;
using System.Drawing;
using System.Collections.ObjectModel;

namespace CalMAN_Workflow
{
    public class JND_VM : BaseChartVM, IBarLineColumnVM
    {
        public IBaseLineChartWindow LineChartWindow
        {
            get { return ChartWindow as BaseLineChartWindow; }
        }

        public JND_Window WindowData
        {
            get { return ChartWindow as JND_Window; }
        }
        /// <summary>
        /// Starts as an empty read-only collection and is not reassigned elsewhere in this class,
        /// so FilteredInteractive returns an empty list here.
        /// </summary>
        protected ReadOnlyCollection<MeasureDataPoint> _FilteredInteractive = new ReadOnlyCollection<MeasureDataPoint>(new List<MeasureDataPoint>());

        public JND_VM(JND_Window ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            WindowData.ShowColoredLines.PropertyChanged += ShowColoredLines_PropertyChanged;
            SetTrendLines();
            SetMeasured();
        }

        /// <summary>
        /// The base handling runs first, then the Y axis type is set; for example, choosing D_GSDF
        /// gives a Log axis and any other sub-type gives Range.
        /// </summary>
        protected override void SubTypeProps_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.SubTypeProps_PropertyChanged(sender, e);
            if (e.PropertyName == "SelectedSubType")
            {
                if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.D_GSDF)
                {
                    YAxisType = AxisType.Log;
                }
                else
                {
                    YAxisType = AxisType.Range;
                }
            }
        }

        void ShowColoredLines_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
                SetTrendLines();
        }

        void SetTrendLines()
        {
            // When checked, the chart gets two green trend lines built with -2 and 2; unchecked
            // clears them with an empty list.
            if (WindowData.ShowColoredLines.EffectiveCheck)
            {
                TrendLines = new List<TrendLineInfo>()
                {
                    new TrendLineInfo(-2,Color.Green),
                    new TrendLineInfo(2,Color.Green)
                };
            }
            else
                TrendLines = new List<TrendLineInfo>();
        }

        /// <summary>
        /// The x values are numeric (stimulus percent or Target_JND), so the axis is always Range.
        /// </summary>
        protected override AxisType GetXAxisType()
        {
            return AxisType.Range;
        }

        public override void SetMeasured()
        {
            Expression<Func<LuminanceMeasurementDataPoint, double>> depPath = null;
            string chartIndep = "UnitStimulusPercent";
            bool isSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            bool includeBlack = true;
            ISeriesColorBindInfo defColor =  new SeriesColorByMeasuredPointColor(Color.LightGray);
            ChartStyle defSeriesType = ChartStyle.LINE;

            // Sub-types not matched here leave depPath null, which produces an empty measured list
            // below.
            if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.JND)
            {
                depPath = point => point.JND;
            }
            else if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.DE_JND)
            {
                depPath = point => point.Signed_dE_JND;
            }
            else if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.D_GSDF)
            {
                // D_GSDF is plotted against Target_JND instead of stimulus percent, and black is
                // excluded from the series.
                chartIndep = "Target_JND";
                depPath = point => point.Delta_GSDF;
                includeBlack = false;
            }
            else if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.JND_DDL)
            {
                depPath = point => point.AVG_JNDperDDL;
            }

            if (depPath != null)
            {
                // JND_DDL is bound as a single light-gray series through GetTargetBinding, so it
                // takes the same collection path a target would. For example, under LINE style it
                // reads Measurements_NoBlack and is drawn as LINE; under BAR it is drawn as BAR.
                if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.JND_DDL)
                {
                    MeasuredBindings = new List<SeriesBindingInfo>() { GetTargetBinding(depPath, chartIndep, isSinglePoint, Color.LightGray, defSeriesType) };
                }
                else
                {
                    // The other sub-types are coloured per measured point, with LightGray passed
                    // as the colour argument, and drawn in the selected chart style.
                    MeasuredBindings = GetSeriesByRunType(ChildWindowContext, chartIndep, depPath, isSinglePoint, defColor, LineChartWindow.ChartStyleProp.SelectedChartStyle, includeBlack);
                }
            }
            else
                MeasuredBindings = new List<SeriesBindingInfo>();
        }
        public override void SetTargets()
        {
            Expression<Func<LuminanceMeasurementDataPoint, double>> targetDepPath = null;
            string chartIndep = "UnitStimulusPercent";
            bool isSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            ChartStyle chartStyle = ChartStyle.LINE;



            List<SeriesBindingInfo> tgtbnds = new List<SeriesBindingInfo>();
            // BAR style gets no target series at all, and DE_JND gets none under any style.
            if (LineChartWindow.ChartStyleProp.SelectedChartStyle != ChartStyle.BAR)
            {
                if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.JND)
                {
                    targetDepPath = point => point.Target_JND;
                    tgtbnds.Add(GetTargetBinding(targetDepPath, chartIndep, isSinglePoint, Color.Yellow, chartStyle));
                }
                else if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.D_GSDF)
                {
                    // Five D_GSDF curves share the Target_JND x axis: yellow for Target_GSDF,
                    // green for the _p10/_n10 pair and red for the _p20/_n20 pair.
                    chartIndep = "Target_JND";
                    targetDepPath = point => point.Target_GSDF;
                    tgtbnds.Add(GetTargetBinding(targetDepPath, chartIndep, isSinglePoint, Color.Yellow, chartStyle));

                    targetDepPath = point => point.Target_GSDF_p10;
                    tgtbnds.Add(GetTargetBinding(targetDepPath, chartIndep, isSinglePoint, Color.Green, chartStyle));

                    targetDepPath = point => point.Target_GSDF_n10;
                    tgtbnds.Add(GetTargetBinding(targetDepPath, chartIndep, isSinglePoint, Color.Green, chartStyle));

                    targetDepPath = point => point.Target_GSDF_p20;
                    tgtbnds.Add(GetTargetBinding(targetDepPath, chartIndep, isSinglePoint, Color.Red, chartStyle));

                    targetDepPath = point => point.Target_GSDF_n20;
                    tgtbnds.Add(GetTargetBinding(targetDepPath, chartIndep, isSinglePoint, Color.Red, chartStyle));
                }

                else if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.JND_DDL)
                {
                    // JND_DDL targets are the yellow Target_AVG_JNDperDDL curve plus a green
                    // _p2/_n2 pair.
                    targetDepPath = point => point.Target_AVG_JNDperDDL;
                    tgtbnds.Add(GetTargetBinding(targetDepPath, chartIndep, isSinglePoint, Color.Yellow, chartStyle));

                    targetDepPath = point => point.Target_AVG_JNDperDDL_p2;
                    tgtbnds.Add(GetTargetBinding(targetDepPath, chartIndep, isSinglePoint, Color.Green, chartStyle));

                    targetDepPath = point => point.Target_AVG_JNDperDDL_n2;
                    tgtbnds.Add(GetTargetBinding(targetDepPath, chartIndep, isSinglePoint, Color.Green, chartStyle));
                }
            }

            TargetBindings = tgtbnds;
        }


        /// <summary>
        /// The indepPath parameter is the x property name and indepvar is the collection path.
        /// Example: LINE with sub-type JND uses the run-type path; LINE with any other sub-type
        /// uses Measurements_NoBlack; BAR uses the run-type path and forces the style to BAR.
        /// </summary>
        private SeriesBindingInfo GetTargetBinding(Expression<Func<LuminanceMeasurementDataPoint, double>> depPath, string indepPath, bool isSingle, Color solidColor, ChartStyle targetStyle)
        {
            string indepvar = "";
            switch (LineChartWindow.ChartStyleProp.SelectedChartStyle)
            {
                case ChartStyle.LINE:
                    if (WindowData.SubTypeProps.SelectedSubType == ChartSubType.JND)
                        indepvar = GetRunTypeDataPath(isSingle);
                    else
                        indepvar = "ChildCalContext.Data.GrayScaleData.Measurements_NoBlack";
                    break;
                case ChartStyle.BAR:
                    indepvar = GetRunTypeDataPath(isSingle);
                    targetStyle = ChartStyle.BAR;
                    break;
                default:
                    indepvar = GetRunTypeDataPath(isSingle);
                    break;
            }

            // The passed style is kept except under BAR, where it was replaced above.
            return new SeriesBindingInfo(ChildWindowContext, indepvar, indepPath, depPath, new UniformSeriesColor(solidColor))
            {
                SeriesDisplayType = targetStyle
            };
        }


        public void SetInteractive()
        {

        }

        public ReadOnlyCollection<MeasureDataPoint> FilteredInteractive
        {
            get { return _FilteredInteractive; }
        }
    }
}
