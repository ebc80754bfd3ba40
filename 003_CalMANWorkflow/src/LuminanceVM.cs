/*
 * View model for the luminance chart. It builds measured and target series bindings from the
 * window's check options (NormalizeY, Breakout, UseLog, ShowTarget, SinglePoint), the current run
 * type and the chosen chart style. The constructor hooks the change events of four of those
 * options and then computes the axis type, the measured series and the targets once. Each handler
 * reacts only to "EffectiveCheck" and rebuilds just the parts that option affects. Results are
 * published by assigning whole new lists to MeasuredBindings and TargetBindings.
 */
using Cal.CalIO;
using CalBinding;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public class LuminanceVM : BaseChartVM, IBarLineColumnVM
    {
        #region Properties
        public IBaseLineChartWindow LineChartWindow
        {
            get { return ChartWindow as BaseLineChartWindow; }
        }

        public LuminanceWindow WindowData
        {
            get { return ChartWindow as LuminanceWindow; }
        }
        #endregion //Properties

        #region Constructors
        /// <summary>
        /// Handlers are attached before the first build, so an option change made later always
        /// triggers a rebuild.
        /// </summary>
        public LuminanceVM(LuminanceWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            WindowData.Breakout.PropertyChanged += Breakout_PropertyChanged;
            WindowData.NormalizeY.PropertyChanged += NormalizeY_PropertyChanged;
            WindowData.UseLog.PropertyChanged += UseLog_PropertyChanged;
            WindowData.ShowTarget.PropertyChanged += ShowTarget_PropertyChanged;

            SetAxisType();
            SetMeasured();
            SetTargets();
        }

        private void ShowTarget_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property notifications from the option are ignored; only a change to its
            // effective check state rebuilds.
            if (e.PropertyName == "EffectiveCheck")
            {
                SetTargets();
            }
        }

        private void UseLog_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                SetAxisType();
            }
        }

        private void NormalizeY_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                // Breakout is enabled only in gamma mode, because SetMeasured reads Breakout only
                // inside its NormalizeY branch. Both lists are rebuilt because the Y accessor of
                // the targets and of the measured series depends on NormalizeY.
                WindowData.Breakout.IsBoxEnabled = WindowData.NormalizeY.EffectiveCheck;
                SetTargets();
                SetMeasured();
            }
        }

        private void SetAxisType()
        {
            UseLogAxis = WindowData.UseLog.EffectiveCheck;
            // With UseLog checked the Y axis is logarithmic; otherwise it is a plain range axis.
            YAxisType = UseLogAxis ? AxisType.Log : AxisType.Range;
        }

        private void Breakout_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                SetMeasured();
            }
        }
        #endregion //Constructors

        #region Methods
        protected override AxisType GetXAxisType()
        {
            // Category whenever any one of these holds: single point, a non-line chart style, or a
            // Luminance_Verification run. For example, a multi-point line chart of a
            // Fixed_Window_Set run gets a range axis.
            if (WindowData.SinglePoint.EffectiveCheck ||
                LineChartWindow.ChartStyleProp.SelectedChartStyle != ChartStyle.LINE || 
                WindowData.RunTypeProp.CurrentRunType == RunType.Luminance_Verification)
            {
                return AxisType.Category;
            }

            return AxisType.Range;
        }

        public override void SetTargets()
        {
            string strPath = "";
            Expression<Func<MeasureDataPoint, double>> pyAccessor = null;
            // X values come from the stimulus percentage, but Luminance_Verification runs use each
            // point's Label instead.
            String sXLabel = "UnitStimulusPercent";
            if (WindowData.RunTypeProp.CurrentRunType == RunType.Luminance_Verification)
                sXLabel = "Label";

            bool bSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            ChartStyle chartStyle = ChartStyle.LINE;
            // Gamma mode plots the normalised target Target_Gamut_Yn; the else branch plots the
            // absolute Target_Unit_Y. The two switches below are otherwise identical.
            if (WindowData.NormalizeY.EffectiveCheck) // Gamma Mode
            {
                pyAccessor = point => point.Target_Gamut_Yn;
                switch (LineChartWindow.ChartStyleProp.SelectedChartStyle)
                {
                    case ChartStyle.LINE:
                        {
                            // For line charts only, runs other than verification and fixed window
                            // read targets from the grayscale luminance target collection at a
                            // fixed path rather than the run-type path.
                            if (WindowData.RunTypeProp.CurrentRunType == RunType.Luminance_Verification || WindowData.RunTypeProp.CurrentRunType == RunType.Fixed_Window_Set)
                            {
                                strPath = GetRunTypeDataPath(bSinglePoint);
                            }
                            else
                            {
                                strPath = "ChildCalContext.Data.GrayScaleData.Measurements.LuminanceTargetCollection";
                            }
                        }
                        break;
                    case ChartStyle.BAR:
                        {
                            strPath = GetRunTypeDataPath(bSinglePoint);
                            // Only the BAR case changes chartStyle; every other style keeps LINE.
                            chartStyle = ChartStyle.BAR;
                        }
                        break;
                    default:
                        {
                            strPath = GetRunTypeDataPath(bSinglePoint);
                        }
                        break;
                }
            }
            else // Y Mode
            {
                pyAccessor = point => point.Target_Unit_Y;
                switch (LineChartWindow.ChartStyleProp.SelectedChartStyle)
                {
                    case ChartStyle.LINE:
                        {
                            if (WindowData.RunTypeProp.CurrentRunType == RunType.Luminance_Verification || WindowData.RunTypeProp.CurrentRunType == RunType.Fixed_Window_Set)
                            {
                                strPath = GetRunTypeDataPath(bSinglePoint);
                            }
                            else
                            {
                                strPath = "ChildCalContext.Data.GrayScaleData.Measurements.LuminanceTargetCollection";
                            }
                        }
                        break;
                    case ChartStyle.BAR:
                        {
                            strPath = GetRunTypeDataPath(bSinglePoint);
                            chartStyle = ChartStyle.BAR;
                        }
                        break;
                    default:
                        {
                            strPath = GetRunTypeDataPath(bSinglePoint);
                        }
                        break;
                }
            }


            // Targets are produced only for non-bar styles with ShowTarget checked; otherwise an
            // empty list, not null, is assigned so any previous target series is cleared.
            if (LineChartWindow.ChartStyleProp.SelectedChartStyle == ChartStyle.BAR 
                || WindowData.ShowTarget.EffectiveCheck == false)
            {
                TargetBindings = new List<SeriesBindingInfo>();
            }
            else
            {
                // A single yellow target series using the path, X label and accessor chosen above.
                TargetBindings = new List<SeriesBindingInfo>()
                {
                    new SeriesBindingInfo(this.ChildWindowContext,strPath, sXLabel,pyAccessor,new UniformSeriesColor(System.Drawing.Color.Yellow))
                    {
                        SeriesDisplayType = chartStyle
                    }
                };
            }
        }

        /// <summary>
        /// Either builds four explicit breakout series or delegates to GetSeriesByRunType; an empty
        /// newBindings list marks that no explicit series were built.
        /// </summary>
        public override void SetMeasured()
        {
            List<SeriesBindingInfo> newBindings = new List<SeriesBindingInfo>();

            string rangePath = "";
            Expression<Func<MeasureDataPoint, double>> pyAccessor = null;
            String sXLabel = "UnitStimulusPercent";
            if (WindowData.RunTypeProp.CurrentRunType == RunType.Luminance_Verification)
                sXLabel = "Label";

            bool bSinglePoint = WindowData.SinglePoint.EffectiveCheck;
            rangePath = GetRunTypeDataPath( bSinglePoint);

            if (WindowData.NormalizeY.EffectiveCheck) // Gamma Mode
            {
                // Breakout plots the Linear_Red, Linear_Green and Linear_Blue channels in their
                // own colours, plus Yn in grey (150, 150, 150). All four share one path, X label
                // and chart style.
                if (WindowData.Breakout.EffectiveCheck) //Breakout
                {
                    pyAccessor = point => point.Yn;
                    Expression<Func<MeasureDataPoint, double>> pyRed = point => point.Linear_Red;
                    Expression<Func<MeasureDataPoint, double>> pyGreen = point => point.Linear_Green;
                    Expression<Func<MeasureDataPoint, double>> pyBlue = point => point.Linear_Blue;

                    newBindings = new List<SeriesBindingInfo>()
                    {
                        new SeriesBindingInfo(this.ChildWindowContext, rangePath,sXLabel,pyRed,new UniformSeriesColor(System.Drawing.Color.Red))
                        {
                            SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle
                        },
                        new SeriesBindingInfo(this.ChildWindowContext, rangePath,sXLabel,pyGreen,new UniformSeriesColor(System.Drawing.Color.Green))
                        {
                            SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle
                        },
                        new SeriesBindingInfo(this.ChildWindowContext, rangePath,sXLabel,pyBlue,new UniformSeriesColor(System.Drawing.Color.Blue))
                        {
                            SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle
                        },
                        new SeriesBindingInfo(this.ChildWindowContext, rangePath,sXLabel,pyAccessor,new UniformSeriesColor(System.Drawing.Color.FromArgb(150, 150, 150)))
                        {
                            SeriesDisplayType = LineChartWindow.ChartStyleProp.SelectedChartStyle
                        }
                    };
                }
                else
                {
                    // Luminance_And_Uniformity and Fixed_Window_Set runs plot Gamut_Yn; every
                    // other run plots Yn.
                    if (WindowData.RunTypeProp.CurrentRunType == RunType.Luminance_And_Uniformity || WindowData.RunTypeProp.CurrentRunType == RunType.Fixed_Window_Set)
                    {
                        pyAccessor = point => point.Gamut_Yn;
                    }
                    else
                    {
                        pyAccessor = point => point.Yn;
                    }
                }
            }
            else // Y Mode
            {
                pyAccessor = point => point.Unit_Y;
            }


            // Still empty unless the breakout branch ran, so the single-accessor case goes to
            // GetSeriesByRunType with a null colour argument.
            if (newBindings.Count == 0)
            {
                newBindings = this.GetSeriesByRunType(this.ChildWindowContext, sXLabel,
                pyAccessor, bSinglePoint, null, LineChartWindow.ChartStyleProp.SelectedChartStyle);
            }


            this.MeasuredBindings = newBindings;
        }

        /// <summary>
        /// Constant 10, whether or not UseLog is checked.
        /// </summary>
        public int LogBase
        {
	        get { return 10; }
        }
        #endregion //Methods
    }
}
