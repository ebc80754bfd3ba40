using System;
using System.Globalization;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// A min/max pair set on a chart axis in one step.
    /// </summary>
    public class RangeAxisMinMaxPair
    {
        public double Min { get; private set; }
        public double Max { get; private set; }

        public RangeAxisMinMaxPair(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// The limits of one chart axis. Setting MinMaxPair sets Min and Max together.
    /// </summary>
    public class AxisRange : SimpleDependencyObject
    {
        private double? _Min;
        public double? Min
        {
            get { return _Min; }
            set
            {
                if (_Min != value)
                {
                    _Min = value;
                    OnPropertyChanged("Min");
                    OnPropertyChanged("MinMaxPair");
                }
            }
        }

        private double? _Max;
        public double? Max
        {
            get { return _Max; }
            set
            {
                if (_Max != value)
                {
                    _Max = value;
                    OnPropertyChanged("Max");
                    OnPropertyChanged("MinMaxPair");
                }
            }
        }

        public RangeAxisMinMaxPair MinMaxPair
        {
            get { return new RangeAxisMinMaxPair(Min ?? 0.0, Max ?? 1.0); }
            set
            {
                _Min = value.Min;
                _Max = value.Max;
                OnPropertyChanged("Min");
                OnPropertyChanged("Max");
                OnPropertyChanged("MinMaxPair");
            }
        }
    }

    /// <summary>
    /// The axis settings of a chart panel: the X and Y limits, the mode (fixed, auto, manual) and
    /// the Y axis logic that recommends the Y limits from the measured values. In Manual mode the
    /// user's limits stay; otherwise each recommendation is applied to Y.
    /// </summary>
    public class AxisProperty : PropertiesControlVM
    {
        private const string AXISMODE_KEY = "AxisMode";
        private const string XMIN_KEY = "XMin";
        private const string XMAX_KEY = "XMax";
        private const string YMIN_KEY = "YMin";
        private const string YMAX_KEY = "YMax";

        public bool IsXEditable { get; private set; }
        public bool IsYEditable { get; private set; }
        public AxisRange X { get; private set; }
        public AxisRange Y { get; private set; }

        public AxisProperty(bool isXEditable, bool isYEditable, IAxisType yAxisLogic)
        {
            this.DisplayOrder = 2;
            IsXEditable = isXEditable;
            IsYEditable = isYEditable;
            X = new AxisRange();
            Y = new AxisRange();
            _CurrentMode = (yAxisLogic is FixedAxis) ? AxisMode.Fixed : AxisMode.Auto;
            YAxisLogic = yAxisLogic;
        }

        private AxisMode _CurrentMode;
        public AxisMode CurrentMode
        {
            get { return _CurrentMode; }
            set
            {
                if (_CurrentMode != value)
                {
                    _CurrentMode = value;
                    OnPropertyChanged("CurrentMode");
                    ApplyRecommended();
                }
            }
        }

        private IAxisType _YAxisLogic;
        public IAxisType YAxisLogic
        {
            get { return _YAxisLogic; }
            set
            {
                if (_YAxisLogic != null)
                {
                    _YAxisLogic.RecomendedAxisValuesChanged -= YAxisLogic_RecomendedAxisValuesChanged;
                }
                _YAxisLogic = value;
                if (_YAxisLogic != null)
                {
                    _YAxisLogic.AxisProp = this;
                    _YAxisLogic.RecomendedAxisValuesChanged += YAxisLogic_RecomendedAxisValuesChanged;
                }
                OnPropertyChanged("YAxisLogic");
                ApplyRecommended();
            }
        }

        private void YAxisLogic_RecomendedAxisValuesChanged(object sender, EventArgs e)
        {
            ApplyRecommended();
        }

        private void ApplyRecommended()
        {
            if (_CurrentMode != AxisMode.Manual && _YAxisLogic != null && !(_YAxisLogic is FixedAxis))
            {
                Y.MinMaxPair = new RangeAxisMinMaxPair(_YAxisLogic.ScaleMin, _YAxisLogic.ScaleMax);
            }
        }

        public override void RestoreData(ChildWindowSaved restoreData)
        {
            if (restoreData == null)
            {
                return;
            }
            ChildWindowSavedProperty node;
            AxisMode mode;
            if (restoreData.Properties.TryFindNode(AXISMODE_KEY, out node) && Enum.TryParse(node.Value, out mode))
            {
                _CurrentMode = mode;
                OnPropertyChanged("CurrentMode");
            }
            if (_CurrentMode == AxisMode.Manual)
            {
                X.Min = ReadDouble(restoreData, XMIN_KEY) ?? X.Min;
                X.Max = ReadDouble(restoreData, XMAX_KEY) ?? X.Max;
                Y.Min = ReadDouble(restoreData, YMIN_KEY) ?? Y.Min;
                Y.Max = ReadDouble(restoreData, YMAX_KEY) ?? Y.Max;
            }
            else
            {
                ApplyRecommended();
            }
        }

        private static double? ReadDouble(ChildWindowSaved restoreData, string key)
        {
            ChildWindowSavedProperty node;
            double value;
            if (restoreData.Properties.TryFindNode(key, out node) && double.TryParse(node.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return null;
        }

        public override void SaveData(ChildWindowSaved saveData)
        {
            saveData.Properties.AddNode(AXISMODE_KEY, CurrentMode.ToString());
            if (X.Min.HasValue) saveData.Properties.AddNode(XMIN_KEY, X.Min.Value.ToString(CultureInfo.InvariantCulture));
            if (X.Max.HasValue) saveData.Properties.AddNode(XMAX_KEY, X.Max.Value.ToString(CultureInfo.InvariantCulture));
            if (Y.Min.HasValue) saveData.Properties.AddNode(YMIN_KEY, Y.Min.Value.ToString(CultureInfo.InvariantCulture));
            if (Y.Max.HasValue) saveData.Properties.AddNode(YMAX_KEY, Y.Max.Value.ToString(CultureInfo.InvariantCulture));
        }

        protected override void DisposeManaged()
        {
            if (_YAxisLogic != null)
            {
                _YAxisLogic.RecomendedAxisValuesChanged -= YAxisLogic_RecomendedAxisValuesChanged;
            }
            X.Dispose();
            Y.Dispose();
            base.DisposeManaged();
        }
    }
}
