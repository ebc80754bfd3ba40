using System;
using System.ComponentModel;

namespace Cal.CalIO
{
    /// <summary>
    /// Rows combining matching points of several ramps (e.g. the additivity of red, green and
    /// blue against white). The rows are built on first request and rebuilt when the targets
    /// change; the black reading (K_) and each ramp's minimum and maximum, measured and target,
    /// are kept for the rows to use.
    /// </summary>
    public abstract class CompositeDataCollection : INotifyPropertyChanged
    {
        protected CompositeDataPoints _compositePoints;
        protected bool _dataRequested;

        public event PropertyChangedEventHandler PropertyChanged;

        public IColorspace FullColorspace { get; protected set; }

        public CompositeDataPoints CompositePoints
        {
            get
            {
                if (!_dataRequested)
                {
                    _dataRequested = true;
                    UpdateCompositePoints();
                }
                return _compositePoints;
            }
            protected set
            {
                _compositePoints = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompositePoints)));
            }
        }

        public abstract void UpdateCompositePoints();

        protected void FullColorspace_TargetsChanged(object sender, EventArgs e)
        {
            UpdateCompositePoints();
        }

        public double K_X { get; set; }
        public double K_Y { get; set; }
        public double K_Z { get; set; }
        public double Min_White { get; set; }
        public double Min_Red { get; set; }
        public double Min_Green { get; set; }
        public double Min_Blue { get; set; }
        public double Min_Cyan { get; set; }
        public double Min_Magenta { get; set; }
        public double Min_Yellow { get; set; }
        public double Max_White { get; set; }
        public double Max_Red { get; set; }
        public double Max_Green { get; set; }
        public double Max_Blue { get; set; }
        public double Max_Cyan { get; set; }
        public double Max_Magenta { get; set; }
        public double Max_Yellow { get; set; }
        public double Target_Min_White { get; set; }
        public double Target_Min_Red { get; set; }
        public double Target_Min_Green { get; set; }
        public double Target_Min_Blue { get; set; }
        public double Target_Min_Cyan { get; set; }
        public double Target_Min_Magenta { get; set; }
        public double Target_Min_Yellow { get; set; }
        public double Target_Max_White { get; set; }
        public double Target_Max_Red { get; set; }
        public double Target_Max_Green { get; set; }
        public double Target_Max_Blue { get; set; }
        public double Target_Max_Cyan { get; set; }
        public double Target_Max_Magenta { get; set; }
        public double Target_Max_Yellow { get; set; }
    }
}
