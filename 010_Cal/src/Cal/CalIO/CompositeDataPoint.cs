/*
 * Holds one row of a composite measurement: an optional white reading plus optional red, green,
 * blue, cyan, magenta and yellow readings. From these, and from the owning
 * CompositeDataCollection's black level (K_X, K_Y, K_Z) and per-channel min/max ranges, it derives
 * additive predictions, normalized values and prediction errors. Every derived value is a get-only
 * property recomputed on each read, so nothing is cached and results follow whatever the data
 * points and parent hold at that moment. No setter raises change events, so a caller that swaps a
 * data point or changes the parent's statistics must call NotifyMeasureChanges for bound views to
 * refresh.
 */
using System;
using System.ComponentModel;


using Cal.CalIO;
using CalAppPlatform;
using MathNet.Numerics.LinearAlgebra;
using Newtonsoft.Json;


namespace Cal.CalIO
{
	public class CompositeDataPoint : INotifyPropertyChanged, IDefineMyColor
    {
        /// <summary>
        /// Not null-checked. Every Linear_* and Target_* getter dereferences it, and so does every
        /// Measured_* fallback, so a null parent throws as soon as a reading is missing or a
        /// normalized value is read.
        /// </summary>
        CompositeDataCollection _parent;
        /// <summary>
        /// The PC_ colour bytes default to 255, 255, 0 and only the second constructor overwrites
        /// them. Red, Green, Blue and UnitStimulusPercent are get-only, so each constructor sets
        /// only the ones it takes and the rest stay 0.
        /// </summary>
        public byte PC_Red { get; set; } = 255;
        public byte PC_Green { get; set; } = 255;
        public byte PC_Blue { get; set; }
        public ushort Red { get; }
        public ushort Green { get; }
        public ushort Blue { get; }
        public double UnitStimulusPercent { get; }

        /// <summary>
        /// The white (all-channel) reading behind Measured_Y, Measured_x and Measured_y. None of
        /// these setters raise PropertyChanged.
        /// </summary>
        MeasureDataPoint _dataPoint;
        public MeasureDataPoint DataPoint { get { return _dataPoint; } set { _dataPoint = value; } }

        MeasureDataPoint _redDataPoint;
        public MeasureDataPoint RedDataPoint { get { return _redDataPoint; } set { _redDataPoint = value; } }

        MeasureDataPoint _greenDataPoint;
        public MeasureDataPoint GreenDataPoint { get { return _greenDataPoint; } set { _greenDataPoint = value; } }

        MeasureDataPoint _blueDataPoint;
        public MeasureDataPoint BlueDataPoint { get { return _blueDataPoint; } set { _blueDataPoint = value; } }

        MeasureDataPoint _cyanDataPoint;
        public MeasureDataPoint CyanDataPoint { get { return _cyanDataPoint; } set { _cyanDataPoint = value; } }

        MeasureDataPoint _magentaDataPoint;
        public MeasureDataPoint MagentaDataPoint { get { return _magentaDataPoint; } set { _magentaDataPoint = value; } }

        MeasureDataPoint _yellowDataPoint;
        public MeasureDataPoint YellowDataPoint { get { return _yellowDataPoint; } set { _yellowDataPoint = value; } }

        /// <summary>
        /// Creates a row with every reading null, so each Measured_* returns the parent's K_Y and
        /// Predicted_x/Predicted_y return 0 until data points are assigned.
        /// </summary>
        public CompositeDataPoint(string label, CompositeDataCollection parent)
        {
            Label = label;
            _parent = parent;
        }

        /// <summary>
        /// Creates a row with only the white reading plus its code values and display colour; the
        /// primary and complement readings stay null.
        /// </summary>
        public CompositeDataPoint(string label, CompositeDataCollection parent,
            MeasureDataPoint dataPoint,
            ushort red, ushort green, ushort blue, byte pc_red, byte pc_green, byte pc_blue)
        {
            Label = label;
            _parent = parent;
            DataPoint = dataPoint;
            Red = red;
            Green = green;
            Blue = blue;
            PC_Red = pc_red;
            PC_Green = pc_green;
            PC_Blue = pc_blue;
        }

        /// <summary>
        /// The label is the stimulus formatted with N0, so 25.4 becomes "25" and 1000 becomes
        /// "1,000" under a culture that groups with commas. Fields are assigned directly, which has
        /// the same effect as the property setters.
        /// </summary>
        public CompositeDataPoint(double unitStimulusPercent, CompositeDataCollection parent, MeasureDataPoint white, MeasureDataPoint red, MeasureDataPoint green, MeasureDataPoint blue, MeasureDataPoint cyan, MeasureDataPoint magenta, MeasureDataPoint yellow)
        {
            UnitStimulusPercent = unitStimulusPercent;
            _parent = parent;
            Label = $"{UnitStimulusPercent:N0}";

            _dataPoint = white;
            _redDataPoint = red;
            _greenDataPoint = green;
            _blueDataPoint = blue;
            _cyanDataPoint = cyan;
            _magentaDataPoint = magenta;
            _yellowDataPoint = yellow;
        }

        /// <summary>
        /// Comes from the red reading alone; a row without one reports 0 even if other readings
        /// exist.
        /// </summary>
        public double Linear_Stimulus_Percent
        {
            get
            {
                return ((RedDataPoint != null) ? RedDataPoint.Linear_Stimulus_Percent : 0);
            }
        }


        #region Measured Primaries

        /// <summary>
        /// A missing reading falls back to the parent's K_Y, so in the sums below an absent channel
        /// counts as a pure black reading and cancels against the K_Y subtraction.
        /// </summary>
        public double Measured_Red
        {
            get
            {
                return (RedDataPoint != null) ? RedDataPoint.Y : _parent.K_Y;
            }
        }

        public double Measured_Green
        {
            get
            {
                return (GreenDataPoint != null) ? GreenDataPoint.Y : _parent.K_Y;
            }
        }

        public double Measured_Blue
        {
            get
            {
                return (BlueDataPoint != null) ? BlueDataPoint.Y : _parent.K_Y;
            }
        }
        #endregion
        
        #region Measured Complements
        /// <summary>
        /// Same fallback as the primaries: a missing complement reading reads as the parent's K_Y.
        /// </summary>
        public double Measured_Cyan
        {
            get
            {
                return (CyanDataPoint != null) ? CyanDataPoint.Y : _parent.K_Y;
            }
        }

        public double Measured_Magenta
        {
            get
            {
                return (MagentaDataPoint != null) ? MagentaDataPoint.Y : _parent.K_Y;
            }
        }

        public double Measured_Yellow
        {
            get
            {
                return (YellowDataPoint != null) ? YellowDataPoint.Y : _parent.K_Y;
            }
        }
        #endregion

        #region Linear Primaries

        /// <summary>
        /// Maps the parent's Min_White to 0 and Max_White to 1 with no clamping. For example, Min
        /// 0.5, Max 100.5 and Measured_Y 50.5 give 0.5, and readings outside the range go below 0
        /// or above 1.
        /// </summary>
        public double Linear_White
        {
            get
            {
                return (Measured_Y - _parent.Min_White) / (_parent.Max_White - _parent.Min_White);
            }
        }

        public double Linear_Red
        {
            get
            {
                return (Measured_Red - _parent.Min_Red) / (_parent.Max_Red - _parent.Min_Red);
            }
        }

        public double Linear_Green
        {
            get
            {
                return (Measured_Green - _parent.Min_Green) / (_parent.Max_Green - _parent.Min_Green);
            }
        }

        public double Linear_Blue
        {
            get
            {
                return (Measured_Blue - _parent.Min_Blue) / (_parent.Max_Blue - _parent.Min_Blue);
            }
        }
        #endregion

        #region Target Linear Primaries

        /// <summary>
        /// Same formula as the Linear_ properties but against the parent's Target_Min/Target_Max,
        /// so one reading can be placed on both the measured and the target scale.
        /// </summary>
        public double Target_Linear_White
        {
            get
            {
                return (Measured_Y - _parent.Target_Min_White) / (_parent.Target_Max_White - _parent.Target_Min_White);
            }
        }

        public double Target_Linear_Red
        {
            get
            {
                return (Measured_Red - _parent.Target_Min_Red) / (_parent.Target_Max_Red - _parent.Target_Min_Red);
            }
        }

        public double Target_Linear_Green
        {
            get
            {
                return (Measured_Green - _parent.Target_Min_Green) / (_parent.Target_Max_Green - _parent.Target_Min_Green);
            }
        }

        public double Target_Linear_Blue
        {
            get
            {
                return (Measured_Blue - _parent.Target_Min_Blue) / (_parent.Target_Max_Blue - _parent.Target_Min_Blue);
            }
        }
        #endregion

        #region Linear Complements

        public double Linear_Cyan
        {
            get
            {
                return (Measured_Cyan - _parent.Min_Cyan) / (_parent.Max_Cyan - _parent.Min_Cyan);
            }
        }

        public double Linear_Magenta
        {
            get
            {
                return (Measured_Magenta - _parent.Min_Magenta) / (_parent.Max_Magenta - _parent.Min_Magenta);
            }
        }

        public double Linear_Yellow
        {
            get
            {
                return (Measured_Yellow - _parent.Min_Yellow) / (_parent.Max_Yellow - _parent.Min_Yellow);
            }
        }
        #endregion

        #region Target Linear Complements

        public double Target_Linear_Cyan
        {
            get
            {
                return (Measured_Cyan - _parent.Target_Min_Cyan) / (_parent.Target_Max_Cyan - _parent.Target_Min_Cyan);
            }
        }

        public double Target_Linear_Magenta
        {
            get
            {
                return (Measured_Magenta - _parent.Target_Min_Magenta) / (_parent.Target_Max_Magenta - _parent.Target_Min_Magenta);
            }
        }

        public double Target_Linear_Yellow
        {
            get
            {
                return (Measured_Yellow - _parent.Target_Min_Yellow) / (_parent.Target_Max_Yellow - _parent.Target_Min_Yellow);
            }
        }
        #endregion

        #region Predicted
        /// <summary>
        /// Additive model: each primary reading includes the black level once, so the three-way sum
        /// contains it three times and subtracting 2·K_Y leaves it once. For example, R 50, G 150,
        /// B 20 and K_Y 0.5 give 220 − 1 = 219. With only red present, the two K_Y fallbacks cancel
        /// and the result is just the red reading.
        /// </summary>
        public double Predicted_Y
        {
            get
            {
                return Measured_Red + Measured_Green + Measured_Blue - 2 * _parent.K_Y;
            }
        }

        /// <summary>
        /// Builds the predicted range by applying the same formula to the parent's per-channel
        /// minimums and maximums, so a row whose three primaries sit at their maximums normalizes
        /// to exactly 1.
        /// </summary>
        public double Linear_Predicted_Y
        {
            get
            {
                var maxPredY = (_parent.Max_Red + _parent.Max_Green + _parent.Max_Blue) - 2 * _parent.K_Y;
                var minPredY = (_parent.Min_Red + _parent.Min_Green + _parent.Min_Blue) - 2 * _parent.K_Y;
                return (Predicted_Y - minPredY) / (maxPredY - minPredY);
            }
        }

        /// <summary>
        /// Uses the target extremes but still the parent's measured K_Y.
        /// </summary>
        public double Target_Linear_Predicted_Y
        {
            get
            {
                var maxPredY = (_parent.Target_Max_Red + _parent.Target_Max_Green + _parent.Target_Max_Blue) - 2 * _parent.K_Y;
                var minPredY = (_parent.Target_Min_Red + _parent.Target_Min_Green + _parent.Target_Min_Blue) - 2 * _parent.K_Y;
                return (Predicted_Y - minPredY) / (maxPredY - minPredY);
            }
        }

        /// <summary>
        /// Unlike Predicted_Y, which substitutes per channel, any missing primary makes the whole
        /// value fall back to K_X. The same holds for Predicted_Z with K_Z.
        /// </summary>
        public double Predicted_X
        {
            get
            {
                if (RedDataPoint == null || GreenDataPoint == null || BlueDataPoint == null)
                {
                    return _parent.K_X;
                }
                return RedDataPoint.X + GreenDataPoint.X + BlueDataPoint.X - 2 * _parent.K_X;
            }
        }

        public double Predicted_Z
        {
            get
            {
                if (RedDataPoint == null || GreenDataPoint == null || BlueDataPoint == null)
                {
                    return _parent.K_Z;
                }
                return RedDataPoint.Z + GreenDataPoint.Z + BlueDataPoint.Z - 2 * _parent.K_Z;
            }
        }

        /// <summary>
        /// Chromaticity x = X/(X+Y+Z); for example X 40, Y 50, Z 10 give 0.4. A zero sum yields a
        /// non-finite quotient, which the IsARealNumber check replaces with 0.
        /// </summary>
        public double Predicted_x
        {
            get
            {
                if (RedDataPoint == null || GreenDataPoint == null || BlueDataPoint == null)
                {
                    return 0;
                }
                var retVal = Predicted_X / (Predicted_X + Predicted_Y + Predicted_Z);
                if (!retVal.IsARealNumber())
                    retVal = 0;
                return retVal;
            }
        }

        public double Predicted_y
        {
            get
            {
                if (RedDataPoint == null || GreenDataPoint == null || BlueDataPoint == null)
                {
                    return 0;
                }
                var retVal = Predicted_Y / (Predicted_X + Predicted_Y + Predicted_Z);
                if (!retVal.IsARealNumber())
                    retVal = 0;
                return retVal;
            }
        }
        #endregion

        #region Measured
        public double Measured_Y
        {
            get
            {
                return (DataPoint != null) ? DataPoint.Y : _parent.K_Y;
            }
        }

        public double Measured_y
        {
            get
            {
                return (DataPoint != null) ? DataPoint.y : 0;
            }
        }

        public double Measured_x
        {
            get
            {
                return (DataPoint != null) ? DataPoint.x : 0;
            }
        }
        #endregion

        #region Deltas

        /// <summary>
        /// Positive when the additive prediction exceeds the measured white reading.
        /// </summary>
        public double Delta_Y
        {
            get
            {
                return Predicted_Y - Measured_Y;
            }
        }


        public double Delta_Y_Abs { get { return Math.Abs(Delta_Y); } }

        /// <summary>
        /// Returns 0 when Predicted_Y is exactly 0. Otherwise it expresses Delta_Y as a percentage
        /// of Measured_Y, clamped to ±1000. For example, predicted 219 against measured 200 gives
        /// 9.5. A zero Measured_Y with a nonzero delta divides to ±Infinity, which the clamp turns
        /// into ±1000.
        /// </summary>
        public double PercentError
        {
            get
            {
                if (Predicted_Y == 0)
                {
                    return 0;
                }
                var prcntErr = (Delta_Y / Measured_Y) * 100.0;
                if (prcntErr > 1000)
                    return 1000;

                if (prcntErr < -1000)
                    return -1000;

                return prcntErr;
            }
        }

        public double PercentError_Abs { get { return Math.Abs(PercentError); } }
        #endregion

        /// <summary>
        /// Raises events only for the white-, primary- and error-based names listed below.
        /// Complement, Linear_White and Target_* values get no event from this call, so views bound
        /// to them do not refresh through it.
        /// </summary>
        public void NotifyMeasureChanges()
        {
            CalcChangeNotificationsPrimaries();
        }

        void CalcChangeNotificationsPrimaries()
        {
            OnPropertyChanged(nameof(Measured_Y));
            OnPropertyChanged(nameof(Measured_x));
            OnPropertyChanged(nameof(Measured_y));
            OnPropertyChanged(nameof(Measured_Red));
            OnPropertyChanged(nameof(Measured_Green));
            OnPropertyChanged(nameof(Measured_Blue));
            OnPropertyChanged(nameof(Predicted_X));
            OnPropertyChanged(nameof(Predicted_Y));
            OnPropertyChanged(nameof(Predicted_Z));
            OnPropertyChanged(nameof(Predicted_x));
            OnPropertyChanged(nameof(Predicted_y));
            OnPropertyChanged(nameof(Delta_Y));
            OnPropertyChanged(nameof(Delta_Y_Abs));
            OnPropertyChanged(nameof(PercentError));
            OnPropertyChanged(nameof(PercentError_Abs));
            OnPropertyChanged(nameof(Linear_Red));
            OnPropertyChanged(nameof(Linear_Green));
            OnPropertyChanged(nameof(Linear_Blue));
            OnPropertyChanged(nameof(Linear_Stimulus_Percent));
        }

        #region Cyan

        /// <summary>
        /// Two readings each carry black once, so only one K_Y is removed. For example, G 150, B 20
        /// and K_Y 0.5 give 169.5.
        /// </summary>
        public double Predicted_Cyan
        {
            get
            {
                return Measured_Green + Measured_Blue - _parent.K_Y;
            }
        }

        /// <summary>
        /// Normalizes against the same two-channel formula applied to the parent's green and blue
        /// extremes; maximum green plus maximum blue maps to 1.
        /// </summary>
        public double Linear_Predicted_Cyan
        {
            get
            {
                var maxPredY = (_parent.Max_Green + _parent.Max_Blue) - _parent.K_Y;
                var minPredY = (_parent.Min_Green + _parent.Min_Blue) - _parent.K_Y;
                return (Predicted_Cyan - minPredY) / (maxPredY - minPredY);
            }
        }

        public double Target_Linear_Predicted_Cyan
        {
            get
            {
                var maxPredY = (_parent.Target_Max_Green + _parent.Target_Max_Blue) - _parent.K_Y;
                var minPredY = (_parent.Target_Min_Green + _parent.Target_Min_Blue) - _parent.K_Y;
                return (Predicted_Cyan - minPredY) / (maxPredY - minPredY);
            }
        }

        public double Delta_Cyan
        {
            get
            {
                return Predicted_Cyan - Measured_Cyan;
            }
        }

        /// <summary>
        /// Same rule as PercentError: 0 when the prediction is exactly 0, otherwise the delta as a
        /// percentage of the measured cyan, clamped to ±1000.
        /// </summary>
        public double PercentErrorCyan
        {
            get
            {
                if (Predicted_Cyan == 0)
                {
                    return 0;
                }
                var prcntErr = (Delta_Cyan / Measured_Cyan) * 100.0;
                if (prcntErr > 1000)
                    return 1000;

                if (prcntErr < -1000)
                    return -1000;

                return prcntErr;
            }
        }

        public double PercentErrorCyan_Abs { get { return Math.Abs(PercentErrorCyan); } }
        #endregion

        #region Magenta
        /// <summary>
        /// Red plus blue readings, with one shared black level removed.
        /// </summary>
        public double Predicted_Magenta
        {
            get
            {
                return Measured_Red + Measured_Blue - _parent.K_Y;
            }
        }

        public double Linear_Predicted_Magenta
        {
            get
            {
                var maxPredY = (_parent.Max_Red + _parent.Max_Blue) - _parent.K_Y;
                var minPredY = (_parent.Min_Red + _parent.Min_Blue) - _parent.K_Y;
                return (Predicted_Magenta - minPredY) / (maxPredY - minPredY);
            }
        }

        public double Target_Linear_Predicted_Magenta
        {
            get
            {
                var maxPredY = (_parent.Target_Max_Red + _parent.Target_Max_Blue) - _parent.K_Y;
                var minPredY = (_parent.Target_Min_Red + _parent.Target_Min_Blue) - _parent.K_Y;
                return (Predicted_Magenta - minPredY) / (maxPredY - minPredY);
            }
        }

        public double Delta_Magenta
        {
            get
            {
                return Predicted_Magenta - Measured_Magenta;
            }
        }

        /// <summary>
        /// Same zero check and ±1000 clamp as the other percent errors, relative to the measured
        /// magenta.
        /// </summary>
        public double PercentErrorMagenta
        {
            get
            {
                if (Predicted_Magenta == 0)
                {
                    return 0;
                }
                var prcntErr = (Delta_Magenta / Measured_Magenta) * 100.0;
                if (prcntErr > 1000)
                    return 1000;

                if (prcntErr < -1000)
                    return -1000;

                return prcntErr;
            }
        }

        public double PercentErrorMagenta_Abs { get { return Math.Abs(PercentErrorMagenta); } }
        #endregion

        #region Yellow
        /// <summary>
        /// Red plus green readings, with one shared black level removed.
        /// </summary>
        public double Predicted_Yellow
        {
            get
            {
                return Measured_Red + Measured_Green - _parent.K_Y;
            }
        }

        public double Linear_Predicted_Yellow
        {
            get
            {
                var maxPredY = (_parent.Max_Red + _parent.Max_Green) - _parent.K_Y;
                var minPredY = (_parent.Min_Red + _parent.Min_Green) - _parent.K_Y;
                return (Predicted_Yellow - minPredY) / (maxPredY - minPredY);
            }
        }

        public double Target_Linear_Predicted_Yellow
        {
            get
            {
                var maxPredY = (_parent.Target_Max_Red + _parent.Target_Max_Green) - _parent.K_Y;
                var minPredY = (_parent.Target_Min_Red + _parent.Target_Min_Green) - _parent.K_Y;
                return (Predicted_Yellow - minPredY) / (maxPredY - minPredY);
            }
        }

        public double Delta_Yellow
        {
            get
            {
                return Predicted_Yellow - Measured_Yellow;
            }
        }

        /// <summary>
        /// Same zero check and ±1000 clamp, relative to the measured yellow.
        /// </summary>
        public double PercentErrorYellow
        {
            get
            {
                if (Predicted_Yellow == 0)
                {
                    return 0;
                }
                var prcntErr = (Delta_Yellow / Measured_Yellow) * 100.0;
                if (prcntErr > 1000)
                    return 1000;

                if (prcntErr < -1000)
                    return -1000;

                return prcntErr;
            }
        }

        public double PercentErrorYellow_Abs { get { return Math.Abs(PercentErrorYellow); } }
        #endregion

        #region Label
        /// <summary>
        /// Set only by the constructors; PaddedLabel appends a single trailing space.
        /// </summary>
        public string Label { get; }
        public string PaddedLabel
        {
            get
            {
                return Label + ' ';
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
