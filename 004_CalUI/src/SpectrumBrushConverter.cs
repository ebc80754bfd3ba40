/*
 * Four of these WPF multi-binding converters shape chart and level displays, and a fifth picks a
 * delta E figure to show. Two of them turn a wavelength-to-color table into a horizontal gradient
 * brush. They take wavelength limits, a plotted shape, a linear axis and a chart, and work out
 * which wavelengths the shape's left and right edges sit on, so the colors line up with the axis.
 * Another turns three level values into a solid brush. Another filters a collection of levels by
 * display ID. The last formats the delta E value that matches a chart subtype.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows;
using System.Windows.Shapes;
using System.Linq;

namespace CalUI
{
  /// <summary>
  /// Builds a gradient brush for a Path so that each table color lands where its wavelength falls
  /// along the chart's horizontal axis. Values are expected in order: lower limit, upper limit,
  /// Path, LinearAxis, Chart.
  /// </summary>
  public class SpectrumBrushConverter : IMultiValueConverter
  {
    /// <summary>
    /// Color stops keyed by wavelength in nanometres, 10 nm apart from 370 to 780. Each key's
    /// position within the shape's wavelength span becomes a gradient offset.
    /// </summary>
    private static readonly Dictionary<int, Color> nmLookUp = new Dictionary<int, Color>
    {
     {370, Color.FromRgb(  0,   0,   0) },
     {380, Color.FromRgb(  4,   0,  20) },
     {390, Color.FromRgb( 12,   0,  40) },
     {400, Color.FromRgb( 29,   0,  76) },
     {410, Color.FromRgb( 53,   0, 130) },
     {420, Color.FromRgb( 92,   0, 217) },
     {430, Color.FromRgb(127,   0, 255) },
     {440, Color.FromRgb(130,   0, 255) },
     {450, Color.FromRgb(107,   0, 255) },
     {460, Color.FromRgb( 36,   0, 255) },
     {470, Color.FromRgb(  0,  53, 255) },
     {480, Color.FromRgb(  0, 124, 236) },
     {490, Color.FromRgb(  0, 166, 179) },
     {500, Color.FromRgb(  0, 206, 130) },
     {510, Color.FromRgb(  0, 249,  72) },
     {520, Color.FromRgb(  0, 255,   0) },
     {530, Color.FromRgb(  0, 255,   0) },
     {540, Color.FromRgb(  0, 255,   0) },
     {550, Color.FromRgb(  0, 255,   0) },
     {560, Color.FromRgb(169, 255,   0) },
     {570, Color.FromRgb(255, 255,   0) },
     {580, Color.FromRgb(255, 224,   0) },
     {590, Color.FromRgb(255, 175,   0) },
     {600, Color.FromRgb(255, 110,   0) },
     {610, Color.FromRgb(255,   0,   0) },
     {620, Color.FromRgb(255,   0,   0) },
     {630, Color.FromRgb(255,   0,   0) },
     {640, Color.FromRgb(255,   0,   0) },
     {650, Color.FromRgb(226,   0,   0) },
     {660, Color.FromRgb(178,   0,   0) },
     {670, Color.FromRgb(133,   0,   0) },
     {680, Color.FromRgb(99,   0,   0) },
     {690, Color.FromRgb(70,   0,   0) },
     {700, Color.FromRgb(49,   0,   0) },
     {710, Color.FromRgb(34,   0,   0) },
     {720, Color.FromRgb(22,   0,   0) },
     {730, Color.FromRgb(13,   0,   0) },
     {740, Color.FromRgb(6,   0,   0) },
     {750, Color.FromRgb(3,   0,   0) },
     {760, Color.FromRgb(1,   0,   0) },
     {770, Color.FromRgb(1,   0,   0) },
     {780, Color.FromRgb(0,   0,   0) }
    };

    /// <summary>
    /// Finds the wavelengths at the shape's left and right edges, then maps every table entry onto
    /// a 0-to-1 offset between them.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      LinearGradientBrush linearGradient = new LinearGradientBrush();

      double lowerMargin = 360;
      double upperMargin = 830;

     
      if (values != null && values.Length >= 2)
      {
        try
        {
          // The two limits may arrive as any convertible type; if either conversion fails, both go
          // back to the defaults together.
          lowerMargin = System.Convert.ToDouble(values[0]);
          upperMargin = System.Convert.ToDouble(values[1]);
        }
        catch (Exception)
        {
          lowerMargin = 360;
          upperMargin = 830;
        }

      }

      // The as casts give null for inputs of the wrong type, and the calls below then dereference
      // them.
      Path path = values[2] as Path;
      LinearAxis axis = values[3] as LinearAxis;
      Chart chart = values[4] as Chart;
      // The code uses the Left and Right of these bounds as horizontal pixel positions within the
      // plot area.
      var theRect = System.Windows.Media.VisualTreeHelper.GetContentBounds(path);
      var axisRect = System.Windows.Media.VisualTreeHelper.GetContentBounds(axis);

      // The chart template must contain an element named "PlotArea" that is a Grid; its width sets
      // the pixel-to-wavelength scale.
      Grid PlotArea = (Grid)chart.Template.FindName("PlotArea", chart);
      var cbRect = System.Windows.Media.VisualTreeHelper.GetContentBounds(PlotArea);

      // Just like linear interpolation where (x0, y0) = (0, lowerMargin) and (x1, y1) = (chart.ActualWidth, upperMargin)
      double DomainRange = upperMargin - lowerMargin;
      double ActualChartWidth = PlotArea.ActualWidth;    

      // Nanometres per pixel. With limits 360 and 830 over a 470-pixel plot area, the slope is 1,
      // so a left edge at 40 px maps to 400 nm.
      double domainSlope = DomainRange/ ActualChartWidth;

      double LeftWavelength = Math.Round((theRect.Left * domainSlope) + lowerMargin);
      double RightWavelength = Math.Round((theRect.Right * domainSlope) + lowerMargin);

      // The axis's own value at each edge replaces the linear estimate whenever it returns one.
      // The estimate is used only when the axis returns null.
      IComparable left = ((IRangeAxis)axis).GetValueAtPosition(new UnitValue(theRect.Left, Unit.Pixels));
      IComparable right = ((IRangeAxis)axis).GetValueAtPosition(new UnitValue(theRect.Right, Unit.Pixels));

      if (left != null)
      {
        // This unboxing needs the axis to return a boxed double; any other type throws
        // InvalidCastException.
        LeftWavelength = (double)left;
      }

      if(right != null)
      {
        RightWavelength = (double)right;
      }

      // Runs left to right across the shape's own bounding box, so offset 0 is its left edge and 1
      // its right edge.
      LinearGradientBrush brush = new LinearGradientBrush();
      brush.StartPoint = new Point(0, 0);
      brush.EndPoint = new Point(1, 0);
      brush.MappingMode = BrushMappingMode.RelativeToBoundingBox;
      // Pad fills any area outside the first and last stop with those stops' colors.
      brush.SpreadMethod = GradientSpreadMethod.Pad;

      // Offsets are not clamped, so wavelengths outside the shape's span get offsets below 0 or
      // above 1. With a span of 400 to 600, 500 maps to 0.5 and 370 to -0.15.
      foreach (var nm in nmLookUp)
      {
        double offset = Percentage(nm.Key, LeftWavelength, RightWavelength);
        brush.GradientStops.Add(new GradientStop(nm.Value, offset));
      }

      return brush;
    }

    /// <summary>
    /// Linear position of point between min and max. Equal min and max make the double division
    /// give infinity or NaN instead of throwing.
    /// </summary>
    static private double Percentage(double point, double min, double max)
    {
      double range = max - min;
      return (point - min)/range;
    }

    /// <summary>
    /// Only one-way binding is supported; converting back always throws.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new Exception("Not implemented");
    }
  }

  /// <summary>
  /// Same gradient mapping as SpectrumBrushConverter, but for a Polygon. It also handles empty
  /// bounds and keeps only offsets strictly inside the shape.
  /// </summary>
  public class SpectrumBrushPolygonConverter : IMultiValueConverter
  {
    /// <summary>
    /// A separate copy of SpectrumBrushConverter's table; the two must be edited together for the
    /// brushes to match.
    /// </summary>
    private static readonly Dictionary<int, Color> nmLookUp = new Dictionary<int, Color>
    {
     {370, Color.FromRgb(  0,   0,   0) },
     {380, Color.FromRgb(  4,   0,  20) },
     {390, Color.FromRgb( 12,   0,  40) },
     {400, Color.FromRgb( 29,   0,  76) },
     {410, Color.FromRgb( 53,   0, 130) },
     {420, Color.FromRgb( 92,   0, 217) },
     {430, Color.FromRgb(127,   0, 255) },
     {440, Color.FromRgb(130,   0, 255) },
     {450, Color.FromRgb(107,   0, 255) },
     {460, Color.FromRgb( 36,   0, 255) },
     {470, Color.FromRgb(  0,  53, 255) },
     {480, Color.FromRgb(  0, 124, 236) },
     {490, Color.FromRgb(  0, 166, 179) },
     {500, Color.FromRgb(  0, 206, 130) },
     {510, Color.FromRgb(  0, 249,  72) },
     {520, Color.FromRgb(  0, 255,   0) },
     {530, Color.FromRgb(  0, 255,   0) },
     {540, Color.FromRgb(  0, 255,   0) },
     {550, Color.FromRgb(  0, 255,   0) },
     {560, Color.FromRgb(169, 255,   0) },
     {570, Color.FromRgb(255, 255,   0) },
     {580, Color.FromRgb(255, 224,   0) },
     {590, Color.FromRgb(255, 175,   0) },
     {600, Color.FromRgb(255, 110,   0) },
     {610, Color.FromRgb(255,   0,   0) },
     {620, Color.FromRgb(255,   0,   0) },
     {630, Color.FromRgb(255,   0,   0) },
     {640, Color.FromRgb(255,   0,   0) },
     {650, Color.FromRgb(226,   0,   0) },
     {660, Color.FromRgb(178,   0,   0) },
     {670, Color.FromRgb(133,   0,   0) },
     {680, Color.FromRgb(99,   0,   0) },
     {690, Color.FromRgb(70,   0,   0) },
     {700, Color.FromRgb(49,   0,   0) },
     {710, Color.FromRgb(34,   0,   0) },
     {720, Color.FromRgb(22,   0,   0) },
     {730, Color.FromRgb(13,   0,   0) },
     {740, Color.FromRgb(6,   0,   0) },
     {750, Color.FromRgb(3,   0,   0) },
     {760, Color.FromRgb(1,   0,   0) },
     {770, Color.FromRgb(1,   0,   0) },
     {780, Color.FromRgb(0,   0,   0) }
    };

    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      LinearGradientBrush linearGradient = new LinearGradientBrush();

      double lowerMargin = 360;
      double upperMargin = 830;

      if (values != null && values.Length >= 2)
      {
        try
        {
          lowerMargin = System.Convert.ToDouble(values[0]);
          upperMargin = System.Convert.ToDouble(values[1]);
        }
        catch (Exception)
        {
          lowerMargin = 360;
          upperMargin = 830;
        }

      }

      Polygon polygon = values[2] as Polygon;
      LinearAxis axis = values[3] as LinearAxis;
      Chart chart = values[4] as Chart;
      var theRect = System.Windows.Media.VisualTreeHelper.GetContentBounds(polygon);
      var axisRect = System.Windows.Media.VisualTreeHelper.GetContentBounds(axis);

      Grid PlotArea = (Grid)chart.Template.FindName("PlotArea", chart);
      var cbRect = System.Windows.Media.VisualTreeHelper.GetContentBounds(PlotArea);

      // Just like linear interpolation where (x0, y0) = (0, lowerMargin) and (x1, y1) = (chart.ActualWidth, upperMargin)
      double DomainRange = upperMargin - lowerMargin;
      double ActualChartWidth = PlotArea.ActualWidth;

      double domainSlope = DomainRange / ActualChartWidth;

      // When the polygon has no measurable extent, the gradient spans the full lower-to-upper
      // limit range.
      double LeftWavelength = lowerMargin;
      double RightWavelength = upperMargin;

      // Zero for both Left and Right is taken to mean the bounds are empty, as when nothing has
      // been laid out yet, so the axis lookup is skipped.
      if (theRect.Left != 0 || theRect.Right != 0)
      {
        LeftWavelength = Math.Round((theRect.Left * domainSlope) + lowerMargin);
        RightWavelength = Math.Round((theRect.Right * domainSlope) + lowerMargin);

        IComparable left = ((IRangeAxis)axis).GetValueAtPosition(new UnitValue(theRect.Left, Unit.Pixels));
        IComparable right = ((IRangeAxis)axis).GetValueAtPosition(new UnitValue(theRect.Right, Unit.Pixels));

        if (left != null)
        {
          LeftWavelength = (double)left;
        }

        if (right != null)
        {
          RightWavelength = (double)right;
        }
      }     

      LinearGradientBrush brush = new LinearGradientBrush();
      brush.StartPoint = new Point(0, 0);
      brush.EndPoint = new Point(1, 0);
      brush.MappingMode = BrushMappingMode.RelativeToBoundingBox;
      brush.SpreadMethod = GradientSpreadMethod.Pad;

      foreach (KeyValuePair<int, System.Windows.Media.Color> pair in nmLookUp)
      {
        double offset = Percentage(pair.Key, LeftWavelength, RightWavelength);
        // Stops at exactly 0 or 1, or outside that range, are dropped, so only wavelengths
        // strictly inside the shape's span add colors.
        if(offset > 0 && offset < 1)
          brush.GradientStops.Add(new GradientStop(pair.Value, offset));
      }

      // If fewer than two stops remain, such as a span narrower than 10 nm between table keys, the
      // brush falls back to two stops: the colors of the entries that First and Last return, at 0
      // and 1.
      if (brush.GradientStops.Count < 2)
      {
        brush.GradientStops.Clear();
        brush.GradientStops.Add(new GradientStop(nmLookUp.First().Value, 0));
        brush.GradientStops.Add(new GradientStop(nmLookUp.Last().Value, 1));
      }

      return brush;
    }

    static private double Percentage(double point, double min, double max)
    {
      double range = max - min;
      return (point - min) / range;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new Exception("Not implemented");
    }
  }

  /// <summary>
  /// Turns three level values into a solid brush, defaulting to black. Optional fourth and fifth
  /// values are flags passed to the level conversion.
  /// </summary>
  public class LevelsToBrushConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {


      var bkBrush = new SolidColorBrush(Colors.Black);


      // With fewer than three values, nothing is parsed and the black brush is returned.
      if (values != null && values.Length >= 3)
      {
        ushort redPoint = 0, greenPoint = 0, bluePoint = 0;

        // Each level must parse as an unsigned 16-bit number from its string form; the first one
        // that fails returns black.
        if (!UInt16.TryParse(values[0].ToString(), out redPoint))
        {
          return bkBrush;
        }

        if (!UInt16.TryParse(values[1].ToString(), out greenPoint))
        {
          return bkBrush;
        }

        if (!UInt16.TryParse(values[2].ToString(), out bluePoint))
        {
          return bkBrush;
        }

        bool PointIsFull = true;
        bool PointIsTV = false;

        // A missing or unparsable fourth value leaves the flag true.
        if (values.Length >= 4 && !bool.TryParse(values[3].ToString(), out PointIsFull))
        {
          PointIsFull = true;
        }

        // A missing fifth value leaves this flag false, but a fifth value that is present and
        // fails to parse sets it true.
        if (values.Length >= 5 && !bool.TryParse(values[4].ToString(), out PointIsTV))
        {
          PointIsTV = true;
        }



        // Each level becomes a fraction using the caller's two flags, then below is turned back
        // into a value with the flags fixed at true and false for display.
        double redFrac = Cal.CalIO.Utility.GetPercentActualFromBit(redPoint,PointIsFull,PointIsTV);
        double greenFrac = Cal.CalIO.Utility.GetPercentActualFromBit(greenPoint, PointIsFull, PointIsTV);
        double blueFrac = Cal.CalIO.Utility.GetPercentActualFromBit(bluePoint, PointIsFull, PointIsTV);

        byte redValue = 0;
        byte greenValue = 0;
        byte blueValue = 0;

        // Cast to byte because Color.FromRgb takes 8-bit channels.
        redValue = (byte)Cal.CalIO.Utility.GetBitFromPercent(redFrac,true,false);
        greenValue = (byte)Cal.CalIO.Utility.GetBitFromPercent(greenFrac, true, false);
        blueValue = (byte)Cal.CalIO.Utility.GetBitFromPercent(blueFrac, true, false);
        bkBrush = new SolidColorBrush(Color.FromRgb(redValue, greenValue, blueValue));

      }
      return bkBrush;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new Exception("Not implemented");
    }
  }

  /// <summary>
  /// Filters a collection of levels to the ones for one display. Values are expected as the
  /// collection first, then the display ID.
  /// </summary>
  public class DisplayFilteredLevelsConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      List<Cal.CalIO.CalLevels> output = new List<Cal.CalIO.CalLevels>();

      try
      {
        // A first value that is not an IEnumerable of CalLevels gives an empty list.
        IEnumerable<Cal.CalIO.CalLevels> input = values[0] as IEnumerable<Cal.CalIO.CalLevels>;

        if (input != null)
        {
          int includedDisplayID;

          output = input.ToList();
          // Without a parsable ID the full copy is returned. Otherwise levels with DisplayID 0 are
          // always kept along with the matching ones, so IDs 0, 1 and 2 filtered by 2 keep 0 and
          // 2.
          if (Int32.TryParse(values[1].ToString(), out includedDisplayID))
            output = output.Where(levels => levels.LevelFamily.DisplayID == 0 || levels.LevelFamily.DisplayID == includedDisplayID).ToList();
        }
      }
      catch
      {
      }

      // Exceptions are swallowed, and whatever the list held at that point is returned: empty, or
      // the unfiltered copy if the filter threw.
      return output;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new Exception("Not implemented");
    }
  }

  /// <summary>
  /// Converts a DeltaE object into a string of E based on the chart subtype
  /// If the incorrect objects are passed in it will return an empty string.
  /// </summary>
  /// <returns>The string value of the E corisponding with the specified chart subtype</returns>
  public class DeltaE_SelectorConverter : IMultiValueConverter
  {
    /// <summary>
    /// The string uses the thread's current culture for the decimal separator, not the culture
    /// argument, and rounds to one decimal place, so 2.36 becomes "2.4".
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The number of characters to display to
      string numPrecision = "0.0";

      // Safty check
      if (values == null || values.Length != 2)
      {
        return "";
      }
      
      // The deltaEs object
      Cal.CalIO.DeltaEs deltaE = values[0] as Cal.CalIO.DeltaEs;

      // The selecting subtype
      CalMAN_Workflow.ChartSubType subType = CalMAN_Workflow.ChartSubType.NOSUBTYPE;

      // If the type is correct then change the value
      if (values[1] is CalMAN_Workflow.ChartSubType)
      {
        // A second value of any other type leaves NOSUBTYPE, which falls to the default case and
        // gives an empty string.
        subType = (CalMAN_Workflow.ChartSubType)values[1];
      }

      // The value to return
      string E = "";

      // A null or wrongly typed first value also gives an empty string.
      if (deltaE != null)
      {
        // Selects what dE to return
        switch (subType)
        {
          case CalMAN_Workflow.ChartSubType.DE2000:
            E = deltaE.dE2000.ToString(numPrecision); 
            break;

          case CalMAN_Workflow.ChartSubType.DE1994:
            E = deltaE.GetDE(Cal.CalIO.DeltaEFormulas.dE94).ToString(numPrecision);
            break;

          case CalMAN_Workflow.ChartSubType.DE1976:
            E = deltaE.GetDE(Cal.CalIO.DeltaEFormulas.dE76_LUV).ToString(numPrecision);
            break;

          case CalMAN_Workflow.ChartSubType.DE1976_LAB:
            E = deltaE.dE76_Lab.ToString(numPrecision);
            break;

          case CalMAN_Workflow.ChartSubType.DE1994_L:
            E = deltaE.GetDE(Cal.CalIO.DeltaEFormulas.dE94_L).ToString(numPrecision);
            break;

          // Any subtype without a case here, including NOSUBTYPE, shows nothing.
          default:
            break;
        }
      }
      
      return E;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new Exception("Not implemented");
    }
  }
}
