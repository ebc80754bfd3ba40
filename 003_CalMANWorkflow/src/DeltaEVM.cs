using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq.Expressions;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Charts the colour error of each point for the selected formula (sub type). With the
    /// luminance error box off the luminance-compensated value is used; the signed box gives the
    /// signed lightness, chroma and hue parts. The targets are zero, so no target series is drawn;
    /// the coloured lines mark the tolerance of 3 (and -3 when signed).
    /// </summary>
    public class DeltaEVM : BaseChartVM, IBarLineColumnVM
    {
        public IBaseLineChartWindow LineChartWindow
        {
            get { return ChartWindow as BaseLineChartWindow; }
        }

        public DeltaEWindow WindowData
        {
            get { return ChartWindow as DeltaEWindow; }
        }

        public DeltaEVM(DeltaEWindow ownerWindow, ChildWindowBaseVM windowContext) : base(ownerWindow, windowContext)
        {
            WindowData.IncludeLuminanceError.PropertyChanged += CheckBox_PropertyChanged;
            WindowData.SignedDeBox.PropertyChanged += CheckBox_PropertyChanged;
            WindowData.ShowColoredLines.PropertyChanged += CheckBox_PropertyChanged;
            SetTrendLines();
            SetMeasured();
            SetTargets();
        }

        private void CheckBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "EffectiveCheck")
            {
                SetTrendLines();
                SetMeasured();
            }
        }

        protected override AxisType GetXAxisType()
        {
            return AxisType.Category;
        }

        private void SetTrendLines()
        {
            List<TrendLineInfo> lines = new List<TrendLineInfo>();
            if (WindowData.ShowColoredLines.EffectiveCheck)
            {
                lines.Add(new TrendLineInfo(3, Color.Green));
                if (WindowData.SignedDeBox.EffectiveCheck)
                {
                    lines.Add(new TrendLineInfo(-3, Color.Green));
                }
            }
            TrendLines = lines;
        }

        public override void SetTargets()
        {
            TargetBindings = new List<SeriesBindingInfo>();
        }

        public override void SetMeasured()
        {
            Expression<Func<MeasureDataPoint, double>> depPath = GetDependentPath(WindowData.SubTypeProps.SelectedSubType,
                WindowData.IncludeLuminanceError.EffectiveCheck, WindowData.SignedDeBox.EffectiveCheck);
            MeasuredBindings = GetSeriesByRunType(ChildWindowContext, "Label", depPath, WindowData.SinglePoint.EffectiveCheck,
                new SeriesColorByMeasuredPointColor(Color.FromArgb(150, 150, 150)), LineChartWindow.ChartStyleProp.SelectedChartStyle);
        }

        private static Expression<Func<MeasureDataPoint, double>> GetDependentPath(ChartSubType subType, bool withLuminance, bool signed)
        {
            switch (subType)
            {
                case ChartSubType.DE1994:
                    if (withLuminance) return point => point.dE94;
                    return point => point.dE94_LuminanceCompensated;
                case ChartSubType.DE1976_LAB:
                    if (withLuminance) return point => point.dE76_Lab;
                    return point => point.dE76_Lab_LuminanceCompensated;
                case ChartSubType.DE1976:
                    if (withLuminance) return point => point.dE76_LUV;
                    return point => point.dE76_LUV_LuminanceCompensated;
                case ChartSubType.DEUV:
                    return point => point.dEuv;
                case ChartSubType.MAX:
                    return point => point.dEMax;
                case ChartSubType.DELTAL:
                    if (signed) return withLuminance ? (Expression<Func<MeasureDataPoint, double>>)(point => point.Signed_dE94_L) : (point => point.Signed_dE94_L_LuminanceCompensated);
                    return withLuminance ? (Expression<Func<MeasureDataPoint, double>>)(point => point.dE94_L) : (point => point.dE94_L_LuminanceCompensated);
                case ChartSubType.DELTAC:
                    if (signed) return withLuminance ? (Expression<Func<MeasureDataPoint, double>>)(point => point.Signed_dE94_C) : (point => point.Signed_dE94_C_LuminanceCompensated);
                    return withLuminance ? (Expression<Func<MeasureDataPoint, double>>)(point => point.dE94_C) : (point => point.dE94_C_LuminanceCompensated);
                case ChartSubType.DELTAH:
                    if (signed) return withLuminance ? (Expression<Func<MeasureDataPoint, double>>)(point => point.Signed_dE94_H) : (point => point.Signed_dE94_H_LuminanceCompensated);
                    return withLuminance ? (Expression<Func<MeasureDataPoint, double>>)(point => point.dE94_H) : (point => point.dE94_H_LuminanceCompensated);
                case ChartSubType.DE2000:
                default:
                    if (withLuminance) return point => point.dE2000;
                    return point => point.dE2000_LuminanceCompensated;
            }
        }

        protected override void DisposeManaged()
        {
            WindowData.IncludeLuminanceError.PropertyChanged -= CheckBox_PropertyChanged;
            WindowData.SignedDeBox.PropertyChanged -= CheckBox_PropertyChanged;
            WindowData.ShowColoredLines.PropertyChanged -= CheckBox_PropertyChanged;
            base.DisposeManaged();
        }
    }
}
