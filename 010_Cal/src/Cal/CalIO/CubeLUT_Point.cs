/*
 * Abstract base for one grid point of a 3D cube LUT, identified by its red, green and blue
 * indices. The constructor packs those indices into a lookup index with
 * Colorspace.EncodeRGB_Index, and does the same for an 8-bit form of them. Subclasses hold the
 * actual color values. SetRGB_Triplet marks which channels change, flags the parent LUT as needing
 * interpolation and then hands the values to DoSetRGB_Triplet. Flag setters raise PropertyChanged
 * only when the value really changes.
 */
using System.ComponentModel;
using CalAppPlatform;

namespace Cal.CalIO
{
    public abstract class CubeLUT_Point : INotifyPropertyChanged, I3D_LUT_Point
    {
        /// <summary>
        /// The owning LUT, whose RequiredInterpolation is set on every SetRGB_Triplet call.
        /// </summary>
        protected readonly CubeLUT_Control ParentLUT;
        protected readonly bool Is8Bit;

        private bool _IsRedDirty;
        private bool _IsGreenDirty;
        private bool _IsBlueDirty;
        private bool _IsManualSet;

        public abstract double Red { get; set; }
        public abstract double Green { get; set; }
        public abstract double Blue { get; set; }

        protected abstract void DoSetRGB_Triplet(double red, double green, double blue);

        public ulong LutspaceIndex { get; private set; }

        public ushort RedIndex { get; private set; }
        public ushort GreenIndex { get; private set; }
        public ushort BlueIndex { get; private set; }

        public ulong LutspaceIndex8Bit { get; private set; }
        public ushort RedIndex8Bit { get; private set; }
        public ushort GreenIndex8Bit { get; private set; }
        public ushort BlueIndex8Bit { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        internal CubeLUT_Point(CubeLUT_Control parentLUT, ushort redIndex, ushort greenIndex, ushort blueIndex, bool is10Bit)
        {
            ParentLUT = parentLUT;

            RedIndex = redIndex;
            GreenIndex = greenIndex;
            BlueIndex = blueIndex;
            // Formatted from the raw indices: 0, 512, 1023 gives "0, 512, 1023".
            TripletString = string.Format("{0}, {1}, {2}", redIndex, greenIndex, blueIndex);

            LutspaceIndex = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);

            // With is10Bit, each index is shifted right two bits, so 1023 becomes 255 and 512
            // becomes 128. Otherwise the index is used unchanged.
            RedIndex8Bit = is10Bit ? (ushort)(redIndex >> 2) : redIndex;
            GreenIndex8Bit = is10Bit ? (ushort)(greenIndex >> 2) : greenIndex;
            BlueIndex8Bit = is10Bit ? (ushort)(blueIndex >> 2) : blueIndex;
            LutspaceIndex8Bit = Colorspace.EncodeRGB_Index(RedIndex8Bit, GreenIndex8Bit, BlueIndex8Bit);

            // Stored as the inverse of is10Bit.
            Is8Bit = !is10Bit;
        }

        public string TripletString { get; private set; }

        public bool IsRedDirty
        {
            get { return _IsRedDirty; }
            // Raises IsRedDirty only on an actual change; the green and blue setters below behave
            // the same way.
            protected set
            {
                if (_IsRedDirty != value)
                {
                    _IsRedDirty = value;
                    OnPropertyChanged("IsRedDirty");
                }
            }
        }

        public bool IsGreenDirty
        {
            get { return _IsGreenDirty; }
            protected set
            {
                if (_IsGreenDirty != value)
                {
                    _IsGreenDirty = value;
                    OnPropertyChanged("IsGreenDirty");
                }
            }
        }

        public bool IsBlueDirty
        {
            get { return _IsBlueDirty; }
            protected set
            {
                if (_IsBlueDirty != value)
                {
                    _IsBlueDirty = value;
                    OnPropertyChanged("IsBlueDirty");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        internal virtual void SetRGB_Triplet(double red, double green, double blue)
        {
            // The flags compare against the current values before DoSetRGB_Triplet replaces them,
            // so this must come first. An exact double comparison means a channel set to its
            // existing value becomes clean again, even if it was dirty before.
            IsRedDirty = (Red != red);
            IsGreenDirty = (Green != green);
            IsBlueDirty = (Blue != blue);

            // Set even when no channel changed.
            ParentLUT.RequiredInterpolation = true;

            DoSetRGB_Triplet(red, green, blue);
        }

        /// <summary>
        /// The explicit interface members only forward to the abstract Red, Green and Blue
        /// properties.
        /// </summary>
        double I3D_LUT_Point.RedValue
        {
            get { return Red; }
        }

        double I3D_LUT_Point.GreenValue
        {
            get { return Green; }
        }

        double I3D_LUT_Point.BlueValue
        {
            get { return Blue; }
        }

        /// <summary>
        /// Raises change notices under both the class names (Red) and the interface names
        /// (RedValue), then clears all three dirty flags.
        /// </summary>
        internal void ValuesReset()
        {
            OnPropertyChanged("Red");
            OnPropertyChanged("RedValue");
            OnPropertyChanged("Green");
            OnPropertyChanged("GreenValue");
            OnPropertyChanged("Blue");
            OnPropertyChanged("BlueValue");

            IsRedDirty = false;
            IsGreenDirty = false;
            IsBlueDirty = false;
        }

        public bool IsManualSet
        {
            get { return _IsManualSet; }
            set
            {
                if (value != _IsManualSet)
                {
                    _IsManualSet = value;
                    OnPropertyChanged("IsManualSet");
                }
            }
        }

        /// <summary>
        /// The same indices widened to double.
        /// </summary>
        public double RedIndexDouble { get { return RedIndex; } }
        public double GreenIndexDouble { get { return GreenIndex; } }
        public double BlueIndexDouble { get { return BlueIndex; } }
    }
}
