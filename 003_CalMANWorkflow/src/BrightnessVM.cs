/*
 * Supplies the brightness chart's bindings to BaseChartVM: one target series and one measured
 * series, both read from the same run-type path relative to ChildWindowContext. Both are built at
 * construction and again on every change the base class reacts to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    using System.Drawing;
    using CalBinding;

    /// <summary>
    /// Brightness chart that plots each point's Target_Yn and measured Yn against its label. It is
    /// always a category chart, with a goldenrod target series and a grey measured series.
    /// </summary>
    public class BrightnessVM : BaseChartVM, IBarLineColumnVM, INotifyPropertyChanged
    {

        /// <summary>
        /// Cast with "as", so it returns null if the window is not a BaseLineChartWindow;
        /// SetTargets and SetMeasured read ChartStyleProp through it, so the window passed in must
        /// be one.
        /// </summary>
        public IBaseLineChartWindow LineChartWindow
        {
            get { return ChartWindow as BaseLineChartWindow; }
        }

        /// <summary>
        /// The constructor only accepts a BrightnessWindow, so this cast returns that same window.
        /// </summary>
        public BrightnessWindow WindowData
        {
            get { return ChartWindow as BrightnessWindow; }
        }

        public BrightnessVM(BrightnessWindow ownerWindow, 
                            ChildWindowBaseVM windowContext)
            : base(ownerWindow, windowContext)
        {
            // The base constructor only subscribes, so the bindings are filled here; it has
            // already set ChartWindow, which these calls need.
            SetMeasured();
            SetTargets();
        }

        /// <summary>
        /// The value is fixed, so the base handlers' XAxisType updates never change anything for
        /// this chart.
        /// </summary>
        protected override AxisType GetXAxisType()
        {
            return AxisType.Category;
        }

        public override void SetTargets()
        {
            var runTypeDataPath = "";
            Expression<Func<MeasureDataPoint, double>> depPropName = null;
            var independentVariablePropPath = "Label";
            // EffectiveCheck becomes isSingle, so a true flag reads the run type's
            // MeasurementsSingle collection.
            var effectiveChk = WindowData.SinglePoint.EffectiveCheck;

            runTypeDataPath = GetRunTypeDataPath(effectiveChk);
            var style = LineChartWindow.ChartStyleProp.SelectedChartStyle;

            // Targets plot Target_Yn against Label, on the same path as the measured series, so
            // both series share one category axis.
            depPropName = point => point.Target_Yn;
            TargetBindings = new List<SeriesBindingInfo>()
            {
                new SeriesBindingInfo(ChildWindowContext, 
                                      runTypeDataPath,
                                      independentVariablePropPath,
                                      depPropName,
                                      new UniformSeriesColor(Color.Goldenrod))
                                      {
                                          SeriesDisplayType = style                
                                      }
            };
        }

        public override void SetMeasured()
        {
            var runTypeDataPath = "";
            Expression<Func<MeasureDataPoint, double>> depPropName = null;
            var independentVariablePropPath = "Label";
            var effectiveChk = WindowData.SinglePoint.EffectiveCheck;

            runTypeDataPath = GetRunTypeDataPath(effectiveChk);
            var style = LineChartWindow.ChartStyleProp.SelectedChartStyle;

            // Measured values plot Yn on the same path as the targets.
            depPropName = point => point.Yn;
            MeasuredBindings = new List<SeriesBindingInfo>()
            {
                new SeriesBindingInfo(ChildWindowContext, 
                                      runTypeDataPath,
                                      independentVariablePropPath,
                                      depPropName,
                                      new SeriesColorByMeasuredPointColor(Color.FromArgb(150, 150, 150))) 
                                      { 
                                          SeriesDisplayType = style
                                      }
            };
        }

        /// <summary>
        /// The value is fixed at 10; nothing in this class uses it.
        /// </summary>
        public int LogBase
        {
            get
            {
                return 10;
            }
        }
    }
}
