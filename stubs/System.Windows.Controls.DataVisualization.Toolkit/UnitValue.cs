// Stands in for System.Windows.Controls.DataVisualization.UnitValue / Unit of the WPF toolkit's charting
// library: a length in pixels or degrees.
namespace System.Windows.Controls.DataVisualization
{
    public enum Unit
    {
        Pixels,
        Degrees,
    }

    public struct UnitValue
    {
        public UnitValue(double value, Unit unit) : this()
        {
            Value = value;
            Unit = unit;
        }

        public double Value { get; private set; }

        public Unit Unit { get; private set; }
    }
}
