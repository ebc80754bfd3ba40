/*
 * Keeps an editable gamma curve as control points of stimulus (0 to 1) and normalised luminance
 * Yn, held in ascending stimulus order, and fits an Akima cubic spline through each point's
 * exponent (log of Yn in base stimulus) against stimulus. A curve starts from five 2.2 power
 * points, from paired stimulus/value lists, or from a saved XML description. Every control point
 * is subscribed to, so an edit is clamped between its neighbours and then refits the spline. Each
 * refit re-evaluates 99 evenly spaced sample points. InitSplinePoints must run before
 * UpdateSpline, because UpdateSpline writes into the sample objects that InitSplinePoints creates.
 */
using MathNet.Numerics.Interpolation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Cal.CalIO
{
    /// <summary>
    /// Class for creating a custom spline
    /// </summary>
    public class CustomGammaSpline : INotifyPropertyChanged
    {
        /// <summary>
        /// Lowest and highest stimulus a control point may hold; CustomGammaPoint clamps its
        /// stimulus to this range, and the list constructor moves inputs outside it onto these
        /// bounds.
        /// </summary>
        public static readonly double NearBlack = 0.001;
        public static readonly double NearWhite = 0.999;
        /// <summary>
        /// With the two end samples (0 and 1) excluded, this gives SplinePoints a length of 99.
        /// </summary>
        private const int steps = 101;

        /// <summary>
        /// A read-only view over _GammaPoints that is replaced by a new wrapper each time a point
        /// is inserted.
        /// </summary>
        public ReadOnlyCollection<CustomGammaPoint> GammaPoints { get; private set; }

        public CustomGammaPoint[] SplinePoints { get { return _SplinePoints; } }
        
        /// <summary>
        /// Gates the Name setter and RemoveablePoints; adding and removing points does not check
        /// it.
        /// </summary>
        public bool Editable { get; private set; }

        /// <summary>
        /// Only the XML constructor sets this to true, and only when the loaded points pass its
        /// ordering check.
        /// </summary>
        public bool IsUseable { get; private set; }


        /// <summary>
        /// This provides the decoding graycurve 1 to tv
        /// </summary>
        internal IInterpolation GammaSpline { get; private set; }

        /// <summary>
        /// Comes only from saved data; when set, points that do not increase are still accepted.
        /// </summary>
        public bool IsAbsolute { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Kept sorted by ascending stimulus by the private AddNewGammaPoint.
        /// </summary>
        List<CustomGammaPoint> _GammaPoints = new List<CustomGammaPoint>();

        /// <summary>
        /// Sample points at stimulus 0.01 to 0.99, filled in by InitSplinePoints and re-evaluated
        /// on every UpdateSpline.
        /// </summary>
        CustomGammaPoint[] _SplinePoints = new CustomGammaPoint[steps - 2];

        /// <summary>
        /// Builds a 2.2 power curve from five points and fits it right away.
        /// </summary>
        public CustomGammaSpline()
        {
            Name = "";

            Editable = true;

            GammaPoints = new ReadOnlyCollection<CustomGammaPoint>(_GammaPoints);

            AddInitGammaPoints();

            InitSplinePoints();

            UpdateSpline();
        }

        /// <summary>
        /// The two lists pair stimulus with Yn by index, and there must be at least five pairs,
        /// which is also the minimum Akima fit needs.
        /// </summary>
        public CustomGammaSpline(string name, IList<double> splinePoints, IList<double> splineValues)
        {
            Editable = true;
            Name = name;

            GammaPoints = new ReadOnlyCollection<CustomGammaPoint>(_GammaPoints);

            if(splinePoints.Count != splineValues.Count || splineValues.Count < 5)
                throw new Exception("Custom gamma points and values must be equal and at least 5");

            // The second pair is mirrored through the origin and placed before the first, giving
            // the fit a point below zero so values near black come from interpolation. Example:
            // (0.25, 0.047) adds (-0.25, -0.047).
            double firstPoint = splinePoints[1];
            double firstValue = splineValues[1];

            List<double> workPoints = new List<double>(splinePoints);
            List<double> workValue = new List<double>(splineValues);

            workPoints.Insert(0, -firstPoint);
            workValue.Insert(0, -firstValue);

            // This helper spline fits Yn directly, not the exponent, and is only used to find Yn
            // at the crop bounds.
            CubicSpline extendedSpline = CubicSpline.InterpolateAkima(workPoints, workValue);

            // just crop off anything really close to black or white.
            for (int i = 0; i < splinePoints.Count; i++)
            {
                // An input below NearBlack, including 0, is replaced by a point at NearBlack with
                // Yn taken from the helper spline. Two such inputs therefore give two points at
                // the same stimulus.
                if (splinePoints[i] < NearBlack)
                {
                    var calcY_atNearBlack = extendedSpline.Interpolate(NearBlack);

                    AddNewGammaPoint(NearBlack, calcY_atNearBlack);
                }
                else if (splinePoints[i] > NearWhite)
                {
                    AddNewGammaPoint(NearWhite, extendedSpline.Interpolate(NearWhite));
                }
                else
                {
                    AddNewGammaPoint(splinePoints[i], splineValues[i]);
                }
            }
            // Sample points must exist before UpdateSpline writes into them.
            InitSplinePoints();

            UpdateSpline();
        }

        /// <summary>
        /// Restores a curve from saved data. With fewer than five points it falls back to the
        /// default 2.2 curve and marks itself unusable.
        /// </summary>
        public CustomGammaSpline(XML_GammaDescription gammaData)
        {
            if (gammaData == null)
                throw new Exception("gammaData cannot be null");

            GammaPoints = new ReadOnlyCollection<CustomGammaPoint>(_GammaPoints);

            Editable = gammaData.editable;

            bool validPoints = false;
            if (gammaData != null && gammaData.points.Count > 4)
            {
                validPoints = true;

            }

            // MinValue sentinels let the first point always pass the ordering check.
            double lastValidPoint = double.MinValue;
            double lastValidY = double.MinValue;
            if (validPoints)
            {
                // Writes the field directly, because the Name setter ignores changes while
                // Editable is false.
                _Name = gammaData.name;

                IsUseable = true; // will reset to false if investigation shows the data to be unusable

                IsAbsolute = gammaData.IsAbsoluteLuminance;

                foreach (var loadPoint in gammaData.points)
                {
                    // The point is added before it is checked, so a point that fails the check
                    // stays in the list. A stimulus outside (0, 1) is skipped by AddNewGammaPoint
                    // but still takes part in the check.
                    AddNewGammaPoint(loadPoint.stim, loadPoint.yn);

                    // Equal values count as not increasing; for example, Yn 0.2 followed by 0.2
                    // stops loading relative data, and the remaining points are dropped.
                    if (loadPoint.stim <= lastValidPoint || loadPoint.yn <= lastValidY)
                    {
                        // the points are not incrementing in the correct direction so we can't
                        // use this data
                        if (!IsAbsolute)
                        {
                            IsUseable = false;
                            break;
                        }
                    }
                    lastValidPoint = loadPoint.stim;
                    lastValidY = loadPoint.yn;
                }
            }
            else
            {
                AddInitGammaPoints();

                IsUseable = false;

                InitSplinePoints();

                UpdateSpline();
            }


            // Unusable data gets no fit, so GammaSpline stays null and the sample slots stay
            // empty.
            if (IsUseable)
            {
                InitSplinePoints();
                UpdateSpline();
            }
        }

        public void SetEditable(bool newState)
        {
            Editable = newState;
        }

        /// <summary>
        /// Each point has Yn = stimulus^2.2 (for example, 0.5 gives about 0.218), so every point's
        /// exponent is 2.2.
        /// </summary>
        void AddInitGammaPoints()
        {
            AddNewGammaPoint(NearBlack, Math.Pow(NearBlack, 2.2));
            AddNewGammaPoint(0.25, Math.Pow(0.25, 2.2));
            AddNewGammaPoint(0.50, Math.Pow(0.50, 2.2));
            AddNewGammaPoint(0.75, Math.Pow(0.75, 2.2));
            AddNewGammaPoint(NearWhite, Math.Pow(NearWhite, 2.2));
        }



        /// <summary>
        /// Sample i gets stimulus (i+1)/100, so 0.01 up to 0.99. New objects replace any earlier
        /// samples.
        /// </summary>
        void InitSplinePoints()
        {
            for (int i = 0; i < SplinePoints.Length; i++)
            {
                SplinePoints[i] = new CustomGammaPoint() { StimulusPercentage = (double)(i+1) / (double)(SplinePoints.Length+1) };
            }
        }


        /// <summary>
        /// Saves only the control points with the name and flags; the sample points are rebuilt
        /// from them on load.
        /// </summary>
        public XML_GammaDescription GetSaveData()
        {
            XML_GammaDescription myData = new XML_GammaDescription()
            {
                editable = Editable,
                name = Name,
                IsAbsoluteLuminance = IsAbsolute,

                points = _GammaPoints.Select((tempPoint) => { return tempPoint.GetSaveData(); }).ToList(),
            };

            return myData;
        }



        /// <summary>
        /// Rejects a stimulus at or outside 0 and 1. A linear scan finds the first point with a
        /// larger stimulus, so an equal stimulus is placed after the existing one. The spline is
        /// not refitted here.
        /// </summary>
        bool AddNewGammaPoint(double stim, double Yn)
        {
            if (stim > 0 && stim < 1)
            {
                CustomGammaPoint point = new CustomGammaPoint() { StimulusPercentage = stim, Yn = Yn };

                // find point to insert this at
                int index = 0;
                for (; index < _GammaPoints.Count; index++)
                {
                    // this point comes before the i index point
                    // so insert it there to keep stim values increasing
                    if (stim < _GammaPoints[index].StimulusPercentage)
                    {
                        break;
                    }
                }

                // Subscribing is what lets later edits of this point be clamped and refit the
                // curve.
                point.PropertyChanged += CustomPoint_Updated;
                _GammaPoints.Insert(index, point);
                UpdateGammaPoints();
                // The answer of RemoveablePoints can change as the count crosses five.
                OnPropertyChanged("RemoveablePoints");

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the neighbouring points, or virtual points (0,0) and (1,1) at the ends. A value
        /// moved past a neighbour is pushed back inside by 1% of the gap between the neighbours.
        /// That assignment raises this handler again, this time in range, which refits the spline.
        /// A value equal to a neighbour is accepted.
        /// </summary>
        private void CustomPoint_Updated(object sender, PropertyChangedEventArgs e)
        {
            CustomGammaPoint changedGammaPoint = sender as CustomGammaPoint;

            if (changedGammaPoint != null)
            {
                int index = _GammaPoints.IndexOf(changedGammaPoint);

                if (index != -1)
                {
                    CustomGammaPoint pointBefore = new CustomGammaPoint() { StimulusPercentage = 0, Yn = 0 };
                    CustomGammaPoint pointAfter = new CustomGammaPoint() { StimulusPercentage = 1, Yn = 1 };

                    if (index > 0)
                    {
                        pointBefore = _GammaPoints[index - 1];
                    }
                    if (index + 1 < _GammaPoints.Count)
                    {
                        pointAfter = _GammaPoints[index + 1];
                    }

                    // Example: neighbours at 0.25 and 0.75, and a point set to 0.8. The gap is
                    // 0.5, the step is 0.005, and the point becomes 0.745. A stimulus change also
                    // raises a Yn notification from the point, so the Yn branch below runs too.
                    if (e.PropertyName == nameof(changedGammaPoint.StimulusPercentage))
                    {
                        var stimResolution = (pointAfter.StimulusPercentage - pointBefore.StimulusPercentage) * 0.01;
                        if (changedGammaPoint.StimulusPercentage < pointBefore.StimulusPercentage)
                        {
                            changedGammaPoint.StimulusPercentage = pointBefore.StimulusPercentage + stimResolution;
                        }
                        else if (changedGammaPoint.StimulusPercentage > pointAfter.StimulusPercentage)
                        {
                            changedGammaPoint.StimulusPercentage = pointAfter.StimulusPercentage - stimResolution;
                        }
                        else
                        {
                            UpdateSpline();
                        }
                    }
                    if (e.PropertyName == nameof(changedGammaPoint.Yn))
                    {
                        var ynResolution = (pointAfter.Yn - pointBefore.Yn) * 0.01;
                        if (changedGammaPoint.Yn < pointBefore.Yn)
                        {
                            changedGammaPoint.Yn = pointBefore.Yn + ynResolution;
                        }
                        else if (changedGammaPoint.Yn > pointAfter.Yn)
                        {
                            changedGammaPoint.Yn = pointAfter.Yn - ynResolution;
                        }
                        else
                        {
                            UpdateSpline();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts the new point on the current curve: the fitted exponent at stim gives Yn =
        /// stim^exponent. For example, an exponent of 2.2 at 0.4 gives about 0.133. Returns false
        /// before any fit exists, or when stim is outside (0, 1).
        /// </summary>
        public bool AddNewGammaPoint(double stim)
        {
            if (GammaSpline == null)
                return false;

            var stimGamma = GammaSpline.Interpolate(stim);

            if (AddNewGammaPoint(stim, Math.Pow(stim, stimGamma)))
            {
                UpdateSpline();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Refuses to go below five points, so the Akima fit in UpdateSpline always has enough
        /// points.
        /// </summary>
        public bool RemoveGammaPoint(CustomGammaPoint oldPoint)
        {
            if (_GammaPoints.Contains(oldPoint) && _GammaPoints.Count > 5)
            {
                oldPoint.PropertyChanged -= CustomPoint_Updated;
                _GammaPoints.Remove(oldPoint);
                UpdateSpline();
                UpdateGammaPoints();
                OnPropertyChanged("RemoveablePoints");
                return true;
            }

            return false;
        }

        public bool RemoveablePoints
        {
            get
            {
                return Editable && (_GammaPoints.Count > 5);
            }
        }

        /// <summary>
        /// Fits the exponent of each control point, not its Yn, against stimulus. Setting
        /// GammaAbsolute on each sample then gives Yn = stimulus^exponent.
        /// </summary>
        void UpdateSpline()
        {
            var inputAbsolute = GammaPoints.Select((CalculationPoint) => { return CalculationPoint.GammaAbsolute; }).ToList();
            var inputPoints = GammaPoints.Select((CalculationPoint) => { return CalculationPoint.StimulusPercentage; }).ToList();

            GammaSpline = CubicSpline.InterpolateAkima(inputPoints, inputAbsolute);

            foreach (var c in SplinePoints)
            {
                c.GammaAbsolute = GammaSpline.Interpolate(c.StimulusPercentage);
            }
        }
        string _Name;
        public string Name
        {
            get { return _Name; }
            set {
                // Changes are ignored while Editable is false, and no notification is raised for
                // them.
                if (Name != value && Editable)
                {
                    _Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Wraps the list again so the raised GammaPoints change carries a new collection object.
        /// </summary>
        void UpdateGammaPoints()
        {
            GammaPoints = new ReadOnlyCollection<CustomGammaPoint>(_GammaPoints);
            OnPropertyChanged(nameof(GammaPoints));
        }

        void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares name, Editable and the control points pairwise in order, using point value
        /// equality. IsAbsolute, IsUseable and the fitted spline are not compared.
        /// </summary>
        public static bool operator ==(CustomGammaSpline lhObj, CustomGammaSpline rhObj)
        {
            if ((lhObj is null) || (rhObj is null))
                return lhObj is null && rhObj is null;

            if (lhObj.Name != rhObj.Name)
                return false;
            if (lhObj.Editable != rhObj.Editable)
                return false;

            if (lhObj.GammaPoints.Count != rhObj.GammaPoints.Count)
                return false;

            for(int i = 0; i < lhObj.GammaPoints.Count; i++)
            {
                if (lhObj.GammaPoints[i] != rhObj.GammaPoints[i])
                    return false;
            }

            return true;
        }

        public static bool operator !=(CustomGammaSpline lhObj, CustomGammaSpline rhObj)
        {
            return !(lhObj == rhObj);
        }

        public override bool Equals(object obj)
        {
            return (obj as CustomGammaSpline) == this;
        }

        /// <summary>
        /// XORs the same fields that == compares, so equal curves hash alike; the order of the
        /// points does not change the hash.
        /// </summary>
        public override int GetHashCode()
        {
            int result = Editable.GetHashCode() ^ GammaPoints.Count.GetHashCode();

            foreach (var point in GammaPoints)
            {
                result ^= point.GetHashCode();
            }

            if (Name != null)
            {
                result ^= Name.GetHashCode();
            }

            return result;
        }

    }


    /// <summary>
    /// Points that make up a custom gamma curve
    /// </summary>
    public class CustomGammaPoint : INotifyPropertyChanged
    {
        double _StimulusPercentage;
        /// <summary>
        /// Clamps to NearBlack..NearWhite. On a change it keeps the point's exponent and recomputes
        /// Yn. Example: exponent 2.2 moved from 0.5 to 0.6 gives Yn of about 0.325.
        /// </summary>
        public double StimulusPercentage
        {
            get { return _StimulusPercentage; }
            set
            {
                if (value < CustomGammaSpline.NearBlack)
                {
                    value = CustomGammaSpline.NearBlack;
                }

                if (value > CustomGammaSpline.NearWhite)
                {
                    value = CustomGammaSpline.NearWhite;
                }

                if (StimulusPercentage != value)
                {
                    // Read before the field changes, because the exponent is derived from the
                    // current stimulus.
                    var myGamma = this.GammaAbsolute;
                    _StimulusPercentage = value;

                    // Writes the field and not the Yn setter, so the Yn notification is raised
                    // explicitly below.
                    _Yn = Math.Pow(_StimulusPercentage, myGamma);

                    OnPropertyChanged(nameof(StimulusPercentage));
                    OnPropertyChanged(nameof(UnitStimulusPercent));
                    OnPropertyChanged(nameof(Yn));
                    OnPropertyChanged("AbsoluteGamma");
                }
            }
        }

        /// <summary>
        /// Stimulus in integer format, i.e. 0 - 100 as opposed to 0 - 1
        /// </summary>
        public double UnitStimulusPercent
        {
            // Scales by 100 each way; for example, 50 sets a stimulus of 0.5.
            get { return StimulusPercentage * 100.0; }
            set { StimulusPercentage = value / 100.0; }
        }

        double _Yn;
        public double Yn
        {
            get { return _Yn; }
            set
            {
                if (_Yn != value)
                {
                    _Yn = value;
                    OnPropertyChanged(nameof(Yn));
                    OnPropertyChanged(nameof(GammaAbsolute));
                }
            }
        }

        /// <summary>
        /// The exponent is ln(Yn)/ln(stimulus); for example, stimulus 0.5 and Yn 0.25 give 2. A NaN
        /// result, as with a fresh point whose values are both 0, is reported as 0.
        /// </summary>
        public double GammaAbsolute
        {
            get
            {
                var gammaResult = Math.Log(Yn, StimulusPercentage);

                if (!double.IsNaN(gammaResult))
                {
                    return gammaResult;
                }

                return 0;
            }
            set
            {
                // Sets Yn to stimulus raised to the given exponent, through the Yn setter, so its
                // notifications fire.
                var newYn = Math.Pow(StimulusPercentage, value);
                if (Math.Abs(newYn - Yn) > double.NegativeInfinity)
                {
                    Yn = newYn;
                }
            }
        }

        public XML_GammaDescription_Point GetSaveData()
        {
            XML_GammaDescription_Point myData = new XML_GammaDescription_Point()
            {
                stim = StimulusPercentage,
                yn = Yn
            };

            return myData;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Exact double comparison of Yn and stimulus.
        /// </summary>
        public static bool operator ==( CustomGammaPoint lhObj, CustomGammaPoint rhObj )
        {
            if( ( lhObj is null ) || ( rhObj is null ) )
                return lhObj is null && rhObj is null;

            if( lhObj.Yn != rhObj.Yn )
                return false;

            if( lhObj.StimulusPercentage != rhObj.StimulusPercentage )
                return false; 

            return true;
        }

        public static bool operator !=( CustomGammaPoint lhObj, CustomGammaPoint rhObj )
        {
            return !( lhObj == rhObj );
        }

        public override bool Equals( object obj )
        {
            return ( obj as CustomGammaPoint ) == this;
        }

        public override int GetHashCode()
        {
            return Yn.GetHashCode() ^ StimulusPercentage.GetHashCode();
        }

    }
}
