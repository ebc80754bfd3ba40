using System;
using System.Linq;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Common part of the Y axis logics: takes the measured range, works out the recommended
    /// scale (Calculate) and raises RecomendedAxisValuesChanged. AbsoluteMin, when set, is a floor
    /// the scale never goes below.
    /// </summary>
    public abstract class AxisTypeBase : IAxisType
    {
        public event EventHandler RecomendedAxisValuesChanged;

        public double ScaleMin { get; protected set; }
        public double ScaleMax { get; protected set; }
        public double MeasuredMinValue { get; private set; }
        public double MeasuredMaxValue { get; private set; }
        public double? Tick { get; set; }
        public double? AbsoluteMin { get; set; }
        public AxisProperty AxisProp { get; set; }

        protected AxisTypeBase(double defaultMin, double defaultMax)
        {
            ScaleMin = defaultMin;
            ScaleMax = defaultMax;
            MeasuredMinValue = defaultMin;
            MeasuredMaxValue = defaultMax;
        }

        public void SetMeasuredMinMax(double min, double max)
        {
            MeasuredMinValue = Math.Min(min, max);
            MeasuredMaxValue = Math.Max(min, max);
            Recalculate();
        }

        protected void Recalculate()
        {
            Calculate();
            if (AbsoluteMin.HasValue && ScaleMin < AbsoluteMin.Value)
            {
                ScaleMin = AbsoluteMin.Value;
            }
            if (ScaleMax <= ScaleMin)
            {
                ScaleMax = ScaleMin + 1.0;
            }
            RecomendedAxisValuesChanged?.Invoke(this, EventArgs.Empty);
        }

        protected abstract void Calculate();
    }

    /// <summary>
    /// Keeps whatever limits are set on the axis; it recommends nothing.
    /// </summary>
    public class FixedAxis : AxisTypeBase
    {
        public FixedAxis() : base(0.0, 1.0) { }

        protected override void Calculate()
        {
            ScaleMin = MeasuredMinValue;
            ScaleMax = MeasuredMaxValue;
        }
    }

    /// <summary>
    /// Starts at zero. The top is the smallest step value that holds the measured maximum; above
    /// the largest step it rises in IncrementsAboveMax (or to the measured maximum when none).
    /// </summary>
    public class ZeroRootedAxis : AxisTypeBase
    {
        public double[] StepDownValues { get; set; }
        public double IncrementsAboveMax { get; set; }

        public ZeroRootedAxis(double defaultMax) : base(0.0, defaultMax)
        {
            ScaleMax = defaultMax;
        }

        protected override void Calculate()
        {
            ScaleMin = 0.0;
            double top = MeasuredMaxValue;
            if (StepDownValues != null && StepDownValues.Length > 0)
            {
                double[] steps = StepDownValues.OrderBy(v => v).ToArray();
                double found = steps.FirstOrDefault(v => v >= top);
                if (found >= top && found > 0)
                {
                    ScaleMax = found;
                    return;
                }
                if (IncrementsAboveMax > 0)
                {
                    ScaleMax = steps[steps.Length - 1] + Math.Ceiling((top - steps[steps.Length - 1]) / IncrementsAboveMax) * IncrementsAboveMax;
                    return;
                }
            }
            ScaleMax = top;
        }
    }

    /// <summary>
    /// Centred on zero: ±range, widened to hold the measured values.
    /// </summary>
    public class TargetZeroAxis : AxisTypeBase
    {
        private readonly double range;

        public TargetZeroAxis() : this(10.0) { }

        public TargetZeroAxis(double range) : base(-range, range)
        {
            this.range = range;
        }

        protected override void Calculate()
        {
            double half = Math.Max(range, Math.Max(Math.Abs(MeasuredMinValue), Math.Abs(MeasuredMaxValue)));
            ScaleMin = -half;
            ScaleMax = half;
        }
    }

    /// <summary>
    /// Centred on 100 (percent): 100 ± 10, widened to hold the measured values.
    /// </summary>
    public class Target100Axis : AxisTypeBase
    {
        public Target100Axis() : base(90.0, 110.0) { }

        protected override void Calculate()
        {
            double half = Math.Max(10.0, Math.Max(Math.Abs(MeasuredMinValue - 100.0), Math.Abs(MeasuredMaxValue - 100.0)));
            ScaleMin = 100.0 - half;
            ScaleMax = 100.0 + half;
        }
    }

    /// <summary>
    /// Around a target range (first the single target value): the target range plus the margin
    /// on each side, widened to hold the measured values; the tick is fixed.
    /// </summary>
    public class RangeTargetAxis : AxisTypeBase
    {
        private readonly double margin;
        private double targetMin;
        private double targetMax;

        public RangeTargetAxis(double target, double margin, double tick) : base(target - margin, target + margin)
        {
            this.margin = margin;
            targetMin = target;
            targetMax = target;
            Tick = tick;
        }

        public void SetTargetRangeMinMax(double min, double max)
        {
            targetMin = Math.Min(min, max);
            targetMax = Math.Max(min, max);
            Recalculate();
        }

        protected override void Calculate()
        {
            ScaleMin = Math.Min(targetMin - margin, MeasuredMinValue);
            ScaleMax = Math.Max(targetMax + margin, MeasuredMaxValue);
        }
    }

    /// <summary>
    /// Follows the measured range exactly.
    /// </summary>
    public class AutoRangeAxis : AxisTypeBase
    {
        public AutoRangeAxis() : base(0.0, 1.0) { }

        protected override void Calculate()
        {
            ScaleMin = MeasuredMinValue;
            ScaleMax = MeasuredMaxValue;
        }
    }

    /// <summary>
    /// For a log axis: the measured range widened to whole powers of ten, never below the floor.
    /// </summary>
    public class AutoBase10RangeAxis : AxisTypeBase
    {
        private readonly double floor;

        public AutoBase10RangeAxis(double floor) : base(floor, 1.0)
        {
            this.floor = floor;
        }

        protected override void Calculate()
        {
            double low = Math.Max(MeasuredMinValue, floor);
            double high = Math.Max(MeasuredMaxValue, low);
            ScaleMin = Math.Pow(10.0, Math.Floor(Math.Log10(low)));
            ScaleMax = Math.Pow(10.0, Math.Ceiling(Math.Log10(high)));
        }
    }
}
