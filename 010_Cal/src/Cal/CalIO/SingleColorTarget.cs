/*
 * Holds the chromaticity targets a calibration gamut works with: one color patch (x, y and a
 * relative luminance Yn), one row of an RGB matrix, and a white point whose Yn stays fixed at 1.0.
 * Each class converts to and from its XML_ record for saving. Each raises PropertyChanged for
 * bindings, and the two target types also raise ValueChanged when their coordinates move. The
 * patch and the white point take their editability from an optional CalGamut parent, and a patch
 * re-announces YnEditable when the parent's CalculateYn changes. Xn and Zn come from Formulas.XZ:
 * the white point caches them, while the patch computes them on every read.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Cal.CalIO
{
    /// <summary>
    /// A single patch target. Without a parent, Editable and YnEditable are both true; with one,
    /// they follow the parent's Editable and CalculateYn.
    /// </summary>
    public class SingleColorTarget : INotifyPropertyChanged, IxyYn, IXnYnZn, IEquatable<IXnYnZn>
    {
        /// <summary>
        /// Set only by the constructors and never replaced. Subscribing to its PropertyChanged
        /// means the parent's event holds a reference back to this target.
        /// </summary>
        CalGamut Parent;
        double _x;
        double _y;
        double _Yn;

        CalAppPlatform.GamutColor _Color;
        public CalAppPlatform.GamutColor Color
        {
            get
            {
                return _Color;
            }
            set
            {
                // Setting the same color again raises nothing and leaves the flags untouched; a
                // new color refreshes IsWhite, IsPrimary and IsSecondary through SetColorFlags.
                if (_Color != value)
                {
                    _Color = value;
                    OnPropertyChanged("Color");
                    SetColorFlags(Color);
                }
            }
        }

        public bool IsWhite { get; private set; }
        public bool IsPrimary { get; private set; }
        public bool IsSecondary { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ValueChanged;

        public SingleColorTarget()
        {
        }
        public SingleColorTarget(CalGamut parent, CalAppPlatform.GamutColor color, double x, double y, double Yn)
        {
            // Color is assigned before anything can subscribe to this object, so its notifications
            // here reach no listener; only the flag update matters.
            this.Color = color;
            this._x = x;
            this._y = y;
            this._Yn = Yn;
            // A null parent is allowed and leaves the target free-standing, with Editable and
            // YnEditable both true.
            if (parent != null)
            {
                Parent = parent;
                Parent.PropertyChanged += new PropertyChangedEventHandler(Parent_PropertyChanged);
            }
        }

        void SetColorFlags(CalAppPlatform.GamutColor color)
        {
            // BackgroundOffTarget counts as white, so it takes white's handling wherever IsWhite
            // is tested. The three groups share no color, so at most one flag is set, and a color
            // outside all three clears them all. PropertyChanged is raised for all three even when
            // a flag did not change.
            IsWhite = ((color == CalAppPlatform.GamutColor.White) || (color == CalAppPlatform.GamutColor.BackgroundOffTarget));
            IsPrimary = (color == CalAppPlatform.GamutColor.Red) || (color == CalAppPlatform.GamutColor.Green) || (color == CalAppPlatform.GamutColor.Blue);
            IsSecondary = (color == CalAppPlatform.GamutColor.Cyan) || (color == CalAppPlatform.GamutColor.Magenta) || (color == CalAppPlatform.GamutColor.Yellow);
            OnPropertyChanged("IsWhite");
            OnPropertyChanged("IsPrimary");
            OnPropertyChanged("IsSecondary");
        }

        void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // YnEditable depends on the parent's CalculateYn, so listeners are told to re-read it
            // when that parent property changes.
            if (e.PropertyName == "CalculateYn")
            {
                OnPropertyChanged("YnEditable");
            }
        }

        public SingleColorTarget(CalGamut parent, XML_SingleColorTarget xmlData)
        {
            // Unlike the other constructor, the parent is subscribed before the XML values are
            // applied. A null xmlData leaves Color at its default value with all flags false and
            // the coordinates at zero.
            this.Parent = parent;
            if (Parent != null)
            {
                Parent.PropertyChanged += new PropertyChangedEventHandler(Parent_PropertyChanged);
            }
            if (xmlData != null)
            {
                // Key must hold the name of a GamutColor member, as GetXMLData writes it. Other
                // text makes Enum.Parse throw ArgumentException, and null makes it throw
                // ArgumentNullException.
                Color = (CalAppPlatform.GamutColor)Enum.Parse(typeof(CalAppPlatform.GamutColor), xmlData.Key);
                // Coordinates go straight into the fields, so no ValueChanged fires and the
                // YnEditable check on Yn is bypassed.
                _x = xmlData.x;
                _y = xmlData.y;
                _Yn = xmlData.Yn;
            }
        }
        public XML_SingleColorTarget GetXMLData()
        {
            // Round-trips with the XML constructor, with Key holding the color's enum name.
            // WhitePointType is left null here.
            return new XML_SingleColorTarget() { x = this._x, y = this._y, Yn = this._Yn, Key = this.Color.ToString() };
        }
        #region Properties

        public double x
        {
            get
            {
                return _x;
            }
            set
            {
                // Exact double comparison: only a different value raises PropertyChanged and then
                // ValueChanged.
                if (_x != value)
                {
                    _x = value;
                    OnPropertyChanged("x");
                    OnValueChanged();
                }
            }
        }
        public double y
        {
            get
            {
                return _y;
            }
            set
            {
                if (_y != value)
                {
                    _y = value;
                    OnPropertyChanged("y");
                    OnValueChanged();
                }
            }
        }
        public double Yn
        {
            get
            {
                return _Yn;
            }
            set
            {
                // A write is silently dropped while YnEditable is false, for example when the
                // parent calculates Yn. SetYn is the path that skips this check.
                if ((_Yn != value) && YnEditable)
                {
                    _Yn = value;
                    OnPropertyChanged("Yn");
                    OnValueChanged();
                }
            }
        }
        /// <summary>
        /// Not stored: every read converts the current x, y and Yn with Formulas.XZ, so the value
        /// follows the latest coordinates, and reading both Xn and Zn runs the conversion twice.
        /// </summary>
        public double Xn
        {
            get
            {
                double X, Z;
                Formulas.XZ(this.x, this.y, this.Yn, out X, out Z);
                return X;
            }
        }
        public double Zn
        {
            get
            {
                double X, Z;
                Formulas.XZ(x, y, Yn, out X, out Z);
                return Z;
            }
        }

        /// <summary>
        /// Same as the Yn setter but without the YnEditable check, so it writes Yn even while the
        /// property is read-only to the user; CopyFrom relies on this.
        /// </summary>
        public void SetYn(double new_Yn)
        {
            if (_Yn != new_Yn)
            {
                _Yn = new_Yn;
                OnPropertyChanged("Yn");
                OnValueChanged();
            }
        }


        public bool Editable
        {
            get
            {
                // Secondary colors (cyan, magenta, yellow) are never editable under a parent;
                // every other color follows the parent's Editable.
                return (Parent != null) ? (!IsSecondary && Parent.Editable) : true;
            }
        }
        public bool YnEditable
        {
            get
            {
                // Under a parent, Yn is editable only when the patch itself is editable and the
                // parent does not calculate Yn.
                return (Parent == null) || (Editable && !Parent.CalculateYn);
            }
        }
        #endregion

        void OnPropertyChanged(string info)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
        private void OnValueChanged()
        {
            EventHandler handler = ValueChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Two nulls compare equal, and a null against an instance compares unequal. Otherwise
        /// color, x, y and Yn must all match exactly, so 0.3 and 0.30000000000000004 differ.
        /// </summary>
        public static bool operator ==(SingleColorTarget lhObject, SingleColorTarget rhObject)
        {
            if (((object)lhObject == null) || ((object)rhObject == null))
            {
                return ((object)lhObject == (object)rhObject);
            }
            /* leave these property out of the equals operator for the single color target...
             * Editable is owned by gamut, not the SingleColorTarget.
             * Parent has not equals operator, and I don't support it anyway.
             */
            if (lhObject.Color == rhObject.Color && lhObject.x == rhObject.x && lhObject.y == rhObject.y &&
                lhObject.Yn == rhObject.Yn)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(SingleColorTarget lhObject, SingleColorTarget rhObject)
        {
            return !(lhObject == rhObject);
        }

        public override int GetHashCode()
        {
            if (Parent != null)
            {
                return (int)this.Color ^ Parent.GetHashCode();
            }
            return (int)Color ^ x.GetHashCode() ^ y.GetHashCode() ^ Yn.GetHashCode();
        }
        public override bool Equals(Object obj)
        {
            // A null or a different type becomes null through as, and the operator then returns
            // false because this is never null.
            var other = obj as SingleColorTarget;
            return this == other;
        }

        /// <summary>
        /// x and y go through their setters, so each changed coordinate raises its own
        /// ValueChanged. Yn uses SetYn, so it is copied even when YnEditable is false. Color is
        /// copied last and refreshes the flags. A null source throws NullReferenceException before
        /// anything changes.
        /// </summary>
        public void CopyFrom(SingleColorTarget source)
        {
            x = source.x;
            y = source.y;
            SetYn(source.Yn);
            Color = source.Color;
        }

        public void SetAll(double x, double y, double Yn)
        {
            // Writes all three fields with no change check and no YnEditable check. It raises
            // ValueChanged once, even when nothing changed, and then the three PropertyChanged
            // notifications.
            _x = x;
            _y = y;
            _Yn = Yn;
            OnValueChanged();
            OnPropertyChanged("x");
            OnPropertyChanged("y");
            OnPropertyChanged("Yn");
        }
        public void SetAll(Double X, double Y, double Z, double Y_Max)
        {
            double w;
            // The w output of Formulas.xyz is discarded; only x and y are kept.
            Formulas.xyz(X, Y, Z, out _x, out _y, out w);
            // Yn is luminance relative to Y_Max: Y = 40 with Y_Max = 80 gives Yn = 0.5. A Y_Max of
            // zero gives Infinity, or NaN when Y is also zero, and throws nothing.
            _Yn = Y / Y_Max;
            OnValueChanged();
            OnPropertyChanged("x");
            OnPropertyChanged("y");
            OnPropertyChanged("Yn");
        }

        public bool Equals(IXnYnZn other)
        {
            if (other == null)
            {
                return false;
            }
            // Compares the derived Xn, Yn and Zn exactly, so a patch can match a WhitePointTarget
            // or any other IXnYnZn, not only another patch.
            return (this.Xn == other.Xn) && (this.Yn == other.Yn) && (this.Zn == other.Zn);
        }

        public static bool AreSimiliar(IxyYn xyYn_A, IxyYn xyYn_B, int xy_decimalPlaces, int Yn_decimalPlaces)
        {
            // Each pair is rounded to the given number of places before comparing: at 3 places,
            // 0.3127 and 0.3131 both become 0.313 and count as equal. Math.Round rounds halves to
            // even here, and a place count below 0 or above 15 throws ArgumentOutOfRangeException.
            var x1 = Math.Round(xyYn_A.x, xy_decimalPlaces);
            var x2 = Math.Round(xyYn_B.x, xy_decimalPlaces);

            var y1 = Math.Round(xyYn_A.y, xy_decimalPlaces);
            var y2 = Math.Round(xyYn_B.y, xy_decimalPlaces);

            var yn1 = Math.Round(xyYn_A.Yn, Yn_decimalPlaces);
            var yn2 = Math.Round(xyYn_B.Yn, Yn_decimalPlaces);

            return (x1 == x2) && (y1 == y2) && (yn1 == yn2);
        }
    }
    /// <summary>
    /// One row of the RGB matrix: X, Y and Z tied to a single primary. The color is limited to red,
    /// green or blue; X, Y and Z stay settable and raise PropertyChanged, but this class has no
    /// ValueChanged event.
    /// </summary>
    public class RGBMatrixRow : INotifyPropertyChanged
    {
        public RGBMatrixRow()
        {
        }
        public event PropertyChangedEventHandler PropertyChanged;
        CalAppPlatform.GamutColor color;
        public RGBMatrixRow(CalAppPlatform.GamutColor color, double X, double Y, double Z)
        {
            // SetColor runs first, so an invalid color throws before any coordinate is stored.
            SetColor(color);
            this._X = X;
            this._Y = Y;
            this._Z = Z;
        }
        public RGBMatrixRow(XML_RGBMatrixRow xmlData)
        {
            _X = xmlData.X;
            _Y = xmlData.Y;
            _Z = xmlData.Z;
            // Coordinates are stored before the Key is parsed. An unknown name makes Enum.Parse
            // throw, and a valid non-primary color makes SetColor throw.
            SetColor((CalAppPlatform.GamutColor)Enum.Parse(typeof(CalAppPlatform.GamutColor), xmlData.Key));
        }
        public XML_RGBMatrixRow GetXMLData()
        {
            return new XML_RGBMatrixRow() { X = this._X, Y = this._Y, Z = this._Z, Key = this.color.ToString() };
        }

        private void SetColor(CalAppPlatform.GamutColor newColor)
        {
            // A color equal to the current one returns at once, with no validation and no
            // notification.
            if (newColor != color)
            {
                if (newColor == CalAppPlatform.GamutColor.Red || newColor == CalAppPlatform.GamutColor.Green || newColor == CalAppPlatform.GamutColor.Blue)
                {
                    color = newColor;
                    NotifyPropertyChanged("Color");
                }
                else
                {
                    throw new ArgumentOutOfRangeException("RGBMatrixRow Can only be for Red, Green or Blue");
                }
            }
        }
        public CalAppPlatform.GamutColor Color
        {
            get
            {
                return color;
            }
        }

        double _X;
        public double X
        {
            get
            {
                return _X;
            }
            set
            {
                if (_X != value)
                {
                    _X = value;
                    NotifyPropertyChanged("X");
                }
            }
        }
        double _Y;
        public double Y
        {
            get
            {
                return _Y;
            }
            set
            {
                if (_Y != value)
                {
                    _Y = value;
                    NotifyPropertyChanged("Y");
                }
            }
        }
        double _Z;
        public double Z
        {
            get
            {
                return _Z;
            }
            set
            {
                if (_Z != value)
                {
                    _Z = value;
                    NotifyPropertyChanged("Z");
                }
            }
        }
        public double[] csArray
        {
            get
            {
                // A new array on every read, in X, Y, Z order; changing it does not touch this
                // row.
                return new double[] { this._X, this._Y, this._Z };
            }
        }

        public void CopyFrom(RGBMatrixRow source)
        {
            this.X = source.X;
            this.Y = source.Y;
            this.Z = source.Z;
            // The color goes into the field directly, without SetColor's primary check and without
            // a Color notification, while the coordinates go through their setters. CopyXYZ_From
            // is the same minus the color.
            this.color = source.Color;
        }
        public void CopyXYZ_From(RGBMatrixRow source)
        {
            this.X = source.X;
            this.Y = source.Y;
            this.Z = source.Z;
        }

        private void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        public static bool operator ==(RGBMatrixRow lhObject, RGBMatrixRow rhObject)
        {
            // Two nulls compare equal, and one null against an instance compares unequal.
            if (((object)lhObject == null) || ((object)rhObject == null))
            {
                return ((object)lhObject == (object)rhObject);
            }
            if (lhObject.Color == rhObject.Color && lhObject.X == rhObject.X && lhObject.Y == rhObject.Y &&
                lhObject.Z == rhObject.Z)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(RGBMatrixRow lhObject, RGBMatrixRow rhObject)
        {
            return !(lhObject == rhObject);
        }

        public override int GetHashCode()
        {
            return (int)Color ^ X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Only an exact RGBMatrixRow passes this test; a derived type compares unequal even
            // with the same values.
            if (obj.GetType() != typeof(RGBMatrixRow))
            {
                return false;
            }

            return this == (RGBMatrixRow)obj;
        }
        public static double[,] GetAsDoubleArray(RGBMatrixRow[] rows)
        {
            // Row i of the result is rows[i] as X, Y, Z, for i from 0 to 2. Fewer than three
            // entries throws IndexOutOfRangeException, a null entry throws NullReferenceException,
            // and entries past the third are ignored.
            return new double[,]
            {
                {rows[0].X,rows[0].Y,rows[0].Z},
                {rows[1].X,rows[1].Y,rows[1].Z},
                {rows[2].X,rows[2].Y,rows[2].Z}
            };
        }

    }
    /// <summary>
    /// The white point target. Yn is fixed at 1.0, and Xn and Zn are cached and refreshed by
    /// UpdateGamut after coordinate changes. WhitePointType records whether x and y came from a
    /// named preset or are Custom; writing different coordinates turns it Custom.
    /// </summary>
    public class WhitePointTarget : INotifyPropertyChanged,IxyYn, IXnYnZn,IEquatable<IXnYnZn>
    {
        CalGamut Parent;
        /// <summary>
        /// Default coordinates, used until a constructor or setter replaces them; the type starts
        /// as Custom.
        /// </summary>
        double _x = 0.31271d;
        double _y = 0.32902d;
        double _Xn;
        double _Zn;
        WhitePointTargets _WhitePointType = WhitePointTargets.Custom;
        bool _Editable;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ValueChanged;

        public WhitePointTarget(CalGamut parent)
        {
            this.Parent = parent;
            // Fills the Xn and Zn cache from the default coordinates; no events fire here.
            Formulas.XZ(_x, _y, this.Yn, out _Xn, out _Zn);
        }
        public WhitePointTarget(CalGamut parent, double x, double y, double Yn)
        {
            this.Parent = parent;
            this.x = x;
            this.y = y;
            // UpdateGamut is called even when x and y equal the defaults and the setters did
            // nothing, so the cache is always filled.
            UpdateGamut();
        }
        public WhitePointTarget(CalGamut parent, XML_SingleColorTarget xmlData)
        {
            Parent = parent;
            // A stored preset type reloads its coordinates from WhitePoints, and the saved x and y
            // are read only for Custom. A missing type, as in records written by
            // SingleColorTarget.GetXMLData, is treated as Custom with the saved x and y.
            if (xmlData.WhitePointType != null)
            {
                WhitePointType = xmlData.WhitePointType.Value;
                if (xmlData.WhitePointType.Value == WhitePointTargets.Custom)
                {
                    x = xmlData.x;
                    y = xmlData.y;
                }
            }
            else
            {
                WhitePointType = WhitePointTargets.Custom;
                this.x = xmlData.x;
                this.y = xmlData.y;
            }
            UpdateGamut();
        }

        public XML_SingleColorTarget GetXMLData()
        {
            // Always written with Key White and Yn 1.0, plus the type. A preset's coordinates are
            // saved too but are not read back on load.
            return new XML_SingleColorTarget()
            {
                x = _x,
                y = _y,
                Yn = 1.0,
                Key = CalAppPlatform.GamutColor.White.ToString(),
                WhitePointType = this.WhitePointType
            };
        }

        public WhitePointTargets WhitePointType
        {
            get 
            {
                return _WhitePointType;
            }
            set
            {
                if (value != _WhitePointType)
                {
                    _WhitePointType = value;
                    // A preset copies its x and y from WhitePoints.GetWhitePoint, while switching
                    // to Custom keeps the current coordinates. Either way, UpdateGamut then
                    // refreshes Xn and Zn and raises ValueChanged.
                    if (value != WhitePointTargets.Custom)
                    {
                        WhitePoints wp = WhitePoints.GetWhitePoint(value);
                        if (value != WhitePointTargets.Custom)
                        {
                            _x = wp.x;
                            _y = wp.y;
                        }
                    }
                    UpdateGamut();
                    OnPropertyChanged("WhitePointType");
                }
            }
        }

        private void UpdateGamut()
        {
            // Recomputes the cache before notifying, so handlers that read Xn, Zn or CCT see the
            // new values.
            Formulas.XZ(_x,_y,this.Yn,out _Xn,out _Zn);
            FireAllPropertyChanged();
            OnValueChanged();
        }

        public CalAppPlatform.GamutColor Color
        {
            get
            {
                return CalAppPlatform.GamutColor.White;
            }
        }
        public double x
        {
            get
            {
                return _x;
            }
            set
            {
                if (_x != value)
                {
                    // Switching to Custom comes first. If the type was a preset, its setter
                    // already runs UpdateGamut once with the old x, and the call below follows
                    // with the new one.
                    this.WhitePointType = WhitePointTargets.Custom;
                    _x = value;
                    UpdateGamut();
                }
            }
        }
        public double y
        {
            get
            {
                return _y;
            }
            set
            {
                if (_y != value)
                {
                    this.WhitePointType = WhitePointTargets.Custom;
                    _y = value;
                    UpdateGamut();
                }
            }
        }
        public double Yn
        {
            get
            {
                return 1.0;
            }
            set
            {
                // nothing, always exists as 1.0
            }
        }
        public double Xn
        {
            get
            {
                return _Xn;
            }
        }
        public double Zn
        {
            get
            {
                return _Zn;
            }
        }
        public double CCT
        {
            get
            {
                // CCT is computed from x and y through Formulas.N and Formulas.CCT, then rounded
                // to a whole number with halves going to even, so 6503.5 reads as 6504.
                return Math.Round(Formulas.CCT(Formulas.N(x, y)), MidpointRounding.ToEven);
            }
            set
            {
                // Only a change in whole degrees acts: with CCT reading 6504, setting 6504.7 does
                // nothing because both floor to 6504.
                if (Math.Floor(value) != Math.Floor(this.CCT))
                {
                    // Values inside open bands around 5000, 5500, 6500 and 7500 select D50, D55,
                    // D65 and D75; for example, 5003 selects D50. Any other value becomes Custom,
                    // with x and y from Formulas.CCT_DSeries.
                    if ((value > 4995 && value < 5005))
                    {
                        this.WhitePointType = WhitePointTargets.D50;
                    }
                    else if ((value > 5495 && value < 5505))
                    {
                        this.WhitePointType = WhitePointTargets.D55;
                    }
                    else if ((value > 6499 && value < 6505))
                    {
                        this.WhitePointType = WhitePointTargets.D65;
                    }
                    else if ((value > 7495 && value < 7505))
                    {
                        this.WhitePointType = WhitePointTargets.D75;
                    }
                    else
                    {
                        // The type becomes Custom before the new coordinates are written, so a
                        // switch away from a preset first notifies with the old point.
                        WhitePointType = WhitePointTargets.Custom;
                        Formulas.CCT_DSeries(value, out _x, out _y);
                    }
                    // Runs even when the preset setter already did. It also covers the case where
                    // that preset was already selected and its setter returned early.
                    UpdateGamut();
                }
            }
        }

        void FireAllPropertyChanged()
        {
            this.OnPropertyChanged("x");
            this.OnPropertyChanged("y");
            this.OnPropertyChanged("Xn");
            this.OnPropertyChanged("Zn");
            this.OnPropertyChanged("CCT");
        }

        public bool Editable
        {
            get
            {
                // With a parent, the parent's Editable decides and the stored flag is only kept;
                // the setter still raises Editable.
                return (Parent == null) ? _Editable : Parent.Editable;
            }
            set
            {
                if (_Editable != value)
                {
                    _Editable = value;
                    OnPropertyChanged("Editable");
                }
            }
        }

        public void SetAll(double x, double y)
        {
            // Always makes the point Custom, even for coordinates that match a preset. Both
            // coordinates are written before a single UpdateGamut, so no listener sees x updated
            // without y.
            this.WhitePointType = WhitePointTargets.Custom;
            _x = x;
            _y = y;
            UpdateGamut();
        }
        public void SetAll(double X, double Y, double Z)
        {
            double w;
            this.WhitePointType = WhitePointTargets.Custom;
            // Only the chromaticity of X, Y, Z is kept; w is dropped, and so is the magnitude,
            // since Yn stays 1.0.
            Formulas.xyz(X, Y, Z, out _x, out _y, out w);
            UpdateGamut();
        }
        public void OnValueChanged()
        {
            EventHandler handler = ValueChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
        public static bool operator ==(WhitePointTarget lhObject, WhitePointTarget rhObject)
        {
            // The Yn term is always 1.0 on both sides, so equality reduces to x and y. Two nulls
            // compare equal, and one null against an instance compares unequal.
            if (((object)lhObject == null) || ((object)rhObject == null))
            {
                return ((object)lhObject == (object)rhObject);
            }
            if (lhObject.Color == rhObject.Color && lhObject.x == rhObject.x && lhObject.y == rhObject.y && 
                lhObject.Yn == rhObject.Yn)
            {
                return true;
            }
            return false;
        }
        public static bool operator !=(WhitePointTarget lhObject, WhitePointTarget rhObject)
        {
            return !(lhObject == rhObject);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Only an exact WhitePointTarget passes; the operator then compares color, x, y and
            // Yn.
            if (obj.GetType() != typeof(WhitePointTarget))
            {
                return false;
            }

            return this == (WhitePointTarget)obj;
        }


        public void CopyFrom(WhitePointTarget source)
        {
            // Copies through the x and y setters. When the coordinates differ, this point becomes
            // Custom even if the source is a preset, and each changed coordinate runs UpdateGamut.
            this.x = source.x;
            this.y = source.y;
        }

        public bool Equals(IXnYnZn other)
        {
            if (other == null)
            {
                return false;
            }
            // Uses the cached Xn and Zn and the fixed Yn of 1.0, so a patch whose Yn is not 1.0
            // never matches.
            return (other.Xn == this.Xn) && (other.Yn == this.Yn) && (other.Zn == this.Zn);

        }
    }
}
