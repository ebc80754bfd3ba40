/*
 * Three ways to colour a chart series point, all behind ISeriesColorBindInfo.GetBrush. The first
 * uses a solid default colour for lines and the measured point's own colour otherwise. The second
 * builds a linear gradient whose stop colours, and optionally offsets, are bound to properties of
 * the point. The third applies one fixed colour regardless of point or style.
 */
namespace CalMAN_Workflow
{
    using System.Drawing;
    using CalBinding;
    using Cal.CalIO;

    public class SeriesColorByMeasuredPointColor : ISeriesColorBindInfo
    {
        private Color DefaultForLine;

        public SeriesColorByMeasuredPointColor(Color defaultForLine)
        {
            DefaultForLine = defaultForLine;
        }

        public IBrushInfo GetBrush(MeasureDataPoint refPoint, ChartStyle chartStyle)
        {
            // A null refPoint is caught here, so PC_Color below is read only from a real point.
            if (chartStyle == ChartStyle.LINE || refPoint == null)
                return new SolidBrushInfo(DefaultForLine);

            return new SolidBrushInfo(refPoint.PC_Color);
        }
    }

    public class BindingDataPointColor : ISeriesColorBindInfo
    {
        private string OriginValuePath;
        private string DistalValuePath;
        private string SplitPath;
        private double SplitValue;

        public BindingDataPointColor(string originValuePath, string distalValuePath, string splitPath, double splitValue)
        {
            OriginValuePath = originValuePath;
            DistalValuePath = distalValuePath;
            SplitPath = splitPath;
            SplitValue = splitValue;
        }

        public IBrushInfo GetBrush(MeasureDataPoint refPoint, ChartStyle chartStyle)
        {
            // The gradient runs from the colour at OriginValuePath at offset 0 to the colour at
            // DistalValuePath at offset 1. With a SplitPath, two inner stops are added whose
            // offsets move with the point's split value, so the blend band shifts. Example with
            // SplitValue 10: a point value of 7 puts the inner stops at 0.05 and 0.6, so the blend
            // starts early; a value of 12 puts them at 0.4 and 0.95.
            LinearGradientBrushInfo multi_stops = new LinearGradientBrushInfo();
            GradientStopInfo origin = new GradientStopInfo() { Offset = 0.0 };
            BindingOperations.SetBinding(origin, SolidBrushInfo.ColorProperty, new Binding(OriginValuePath) { Source = refPoint });
            multi_stops.GradientStopInfos.Add(origin);
            if (SplitPath != null)
            {
                BindingDataPointColor.Offset_Converter offsetC = new Offset_Converter();
                GradientStopInfo darkenOne = new GradientStopInfo();
                BindingOperations.SetBinding(darkenOne, GradientStopInfo.OffsetProperty, new Binding(SplitPath) { Source = refPoint, Converter = offsetC, ConverterParameter = new double[] { SplitValue, 0.05, 0.4 } });
                BindingOperations.SetBinding(darkenOne, SolidBrushInfo.ColorProperty, new Binding(OriginValuePath) { Source = refPoint });
                multi_stops.GradientStopInfos.Add(darkenOne);
                GradientStopInfo darkenTwo = new GradientStopInfo();
                BindingOperations.SetBinding(darkenTwo, GradientStopInfo.OffsetProperty, new Binding(SplitPath) { Source = refPoint, Converter = offsetC, ConverterParameter = new double[] { SplitValue, 0.6, 0.95 } });
                BindingOperations.SetBinding(darkenTwo, SolidBrushInfo.ColorProperty, new Binding(DistalValuePath) { Source = refPoint });
                multi_stops.GradientStopInfos.Add(darkenTwo);
            }
            GradientStopInfo distal = new GradientStopInfo() { Offset = 1.0 };
            BindingOperations.SetBinding(distal, SolidBrushInfo.ColorProperty, new Binding(DistalValuePath) { Source = refPoint });
            multi_stops.GradientStopInfos.Add(distal);
            // COLUMN runs the gradient from bottom to top and BAR from left to right, so the
            // origin colour sits at the base of the bar. Other styles keep the brush's default
            // points. LINE discards the gradient built above and returns light grey.
            if (chartStyle == ChartStyle.COLUMN)
            {
                multi_stops.StartPoint = new Point(0, 1);
                multi_stops.EndPoint = new Point(0, 0);
            }
            else if (chartStyle == ChartStyle.BAR)
            {
                multi_stops.StartPoint = new Point(0, 0);
                multi_stops.EndPoint = new Point(1, 0);
            }
            else if (chartStyle == ChartStyle.LINE)
                return new SolidBrushInfo(Color.LightGray);


            return multi_stops;
        }
        protected class Offset_Converter : ISimpleValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // 0.5 is returned when the conversion fails, for example on a null or non-double
                // value or a parameter array with fewer than three entries, because the catch
                // swallows the error.
                double offset_final = 0.5;
                try
                {
                    double split = (double) value;
                    double[] offsetData = (double[]) parameter;
                    // A value equal to the split takes the upper offset, offsetData[2].
                    if (split < offsetData[0])
                        offset_final = offsetData[1];
                    else
                        offset_final = offsetData[2];
                }
                catch
                {
                }
                return offset_final;
            }
            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return @"error";
            }
        }
    }

    public class UniformSeriesColor : ISeriesColorBindInfo
    {
        private Color UniformColor;
        
        public UniformSeriesColor(Color uniformColor)
        {
            UniformColor = uniformColor;
        }

        /// <summary>
        /// Ignores both the point and the chart style.
        /// </summary>
        public IBrushInfo GetBrush(MeasureDataPoint refPoint, ChartStyle chartStyle)
        {
            return new SolidBrushInfo(UniformColor);
        }
    }
}
