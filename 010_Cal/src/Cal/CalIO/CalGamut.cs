using CalAppPlatform;
using System;
using CalAppPlatform;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Valmenex.LorneBex;

namespace Cal.CalIO
{
    /// <summary>
    /// A target gamut: white point, primaries, the secondaries derived from them, and the RGB to XYZ
    /// matrix. Changing white or a primary recalculates the rest unless a copy is in progress.
    /// </summary>
    public class CalGamut : INotifyPropertyChanged, IDisposable, IGamutConversionSpace
    {
        readonly GamutCalculator calculator;
        bool _CalculateYn = true;
        bool _GamutCopyInProgress;
        GamutPrimarySet _Primaries = GamutPrimarySet.Custom;

        public event PropertyChangedEventHandler PropertyChanged;

        public string GamutName { get; set; }
        public bool Temp { get; set; }
        public bool Editable { get; set; }
        public bool IsDolbyVision { get; set; }
        public bool SecondariesMiscalculation { get; set; }
        public XML_GammaFormula GammaFormula { get; set; }
        public Gamut3DLut_XML Gamut3DLUT { get; set; }
        public XmlKeyValueNode[] MetaData { get; set; }

        public WhitePointTarget White { get; private set; }
        public SingleColorTarget Red { get; private set; }
        public SingleColorTarget Green { get; private set; }
        public SingleColorTarget Blue { get; private set; }
        public SingleColorTarget Cyan { get; private set; }
        public SingleColorTarget Magenta { get; private set; }
        public SingleColorTarget Yellow { get; private set; }
        public RGBMatrixRow R { get; private set; }
        public RGBMatrixRow G { get; private set; }
        public RGBMatrixRow B { get; private set; }

        public CalGamut(string name) : this(name, false, true, null, false)
        {
        }
        public CalGamut(string name, bool temp) : this(name, temp, true, null, false)
        {
        }
        public CalGamut(string name, bool temp, bool editable, XML_GammaFormula gammaFormula) : this(name, temp, editable, gammaFormula, false)
        {
        }
        public CalGamut(string name, bool temp, bool editable, XML_GammaFormula gammaFormula, bool isDolbyVision)
        {
            calculator = new GamutCalculator(this);
            GamutName = name;
            Temp = temp;
            Editable = editable;
            GammaFormula = gammaFormula;
            IsDolbyVision = isDolbyVision;
            White = new WhitePointTarget(this);
            White.WhitePointType = WhitePointTargets.D65;
            Red = new SingleColorTarget(this, CalAppPlatform.GamutColor.Red, 0, 0, 0);
            Green = new SingleColorTarget(this, CalAppPlatform.GamutColor.Green, 0, 0, 0);
            Blue = new SingleColorTarget(this, CalAppPlatform.GamutColor.Blue, 0, 0, 0);
            Cyan = new SingleColorTarget(this, CalAppPlatform.GamutColor.Cyan, 0, 0, 0);
            Magenta = new SingleColorTarget(this, CalAppPlatform.GamutColor.Magenta, 0, 0, 0);
            Yellow = new SingleColorTarget(this, CalAppPlatform.GamutColor.Yellow, 0, 0, 0);
            R = new RGBMatrixRow(CalAppPlatform.GamutColor.Red, 0, 0, 0);
            G = new RGBMatrixRow(CalAppPlatform.GamutColor.Green, 0, 0, 0);
            B = new RGBMatrixRow(CalAppPlatform.GamutColor.Blue, 0, 0, 0);
            Primaries = GamutPrimarySet.Rec709_sRGB;
            HookTargets();
        }

        public CalGamut(XML_CalGamut xmlData) : this(xmlData.DisplayString, SafeBool(xmlData.Temp), SafeBool(xmlData.Edit), xmlData.GammaFormula, xmlData.IsDolbyVision)
        {
            _CalculateYn = xmlData.CalculateYn;
            Gamut3DLUT = xmlData.Gamut3DLUT;
            MetaData = xmlData.MetaData;
            if (xmlData.GamutPrimaries != GamutPrimaryTypes.Custom && xmlData.GamutPrimaries != GamutPrimaryTypes.Unknown)
            {
                _Primaries = GamutPrimarySet.GetGamutPrimaries(xmlData.GamutPrimaries);
            }
            GamutCopyInProgress = true;
            foreach (var coord in xmlData.Coord ?? new XML_SingleColorTarget[0])
            {
                if (coord.Key == CalAppPlatform.GamutColor.White.ToString())
                {
                    var white = new WhitePointTarget(this, coord);
                    White.WhitePointType = white.WhitePointType;
                    White.x = white.x;
                    White.y = white.y;
                    continue;
                }
                var target = GetColorInfo((CalAppPlatform.GamutColor)Enum.Parse(typeof(CalAppPlatform.GamutColor), coord.Key));
                if (target != null)
                {
                    target.x = coord.x;
                    target.y = coord.y;
                    target.SetYn(coord.Yn);
                }
            }
            GamutCopyInProgress = false;
        }

        static bool SafeBool(string value)
        {
            bool result;
            return bool.TryParse(value, out result) && result;
        }

        void HookTargets()
        {
            foreach (var target in new INotifyPropertyChanged[] { White, Red, Green, Blue })
            {
                if (target is WhitePointTarget)
                {
                    ((WhitePointTarget)target).ValueChanged += Target_ValueChanged;
                }
                else
                {
                    ((SingleColorTarget)target).ValueChanged += Target_ValueChanged;
                }
            }
            ProcessGamutUpdate();
        }

        void Target_ValueChanged(object sender, EventArgs e)
        {
            if (!GamutCopyInProgress)
            {
                ProcessGamutUpdate();
            }
        }

        /// <summary>
        /// True while a caller writes several coordinates; the update runs once when it is cleared.
        /// </summary>
        public bool GamutCopyInProgress
        {
            get { return _GamutCopyInProgress; }
            set
            {
                if (_GamutCopyInProgress != value)
                {
                    _GamutCopyInProgress = value;
                    if (!value)
                    {
                        ProcessGamutUpdate();
                    }
                }
            }
        }

        public bool CalculateYn
        {
            get { return _CalculateYn; }
            set
            {
                if (_CalculateYn != value)
                {
                    _CalculateYn = value;
                    OnPropertyChanged("CalculateYn");
                }
            }
        }

        /// <summary>
        /// Setting a named set writes its chromaticities into the primaries.
        /// </summary>
        public GamutPrimarySet Primaries
        {
            get { return _Primaries; }
            set
            {
                if (value == null)
                {
                    return;
                }
                _Primaries = value;
                if (value != GamutPrimarySet.Custom)
                {
                    bool copying = GamutCopyInProgress;
                    _GamutCopyInProgress = true;
                    Red.x = value.Red_x; Red.y = value.Red_y;
                    Green.x = value.Green_x; Green.y = value.Green_y;
                    Blue.x = value.Blue_x; Blue.y = value.Blue_y;
                    _GamutCopyInProgress = copying;
                    if (!copying)
                    {
                        ProcessGamutUpdate();
                    }
                }
                OnPropertyChanged("Primaries");
            }
        }

        /// <summary>
        /// Derives the secondaries, the primary luminances (when CalculateYn) and the matrix.
        /// </summary>
        public void ProcessGamutUpdate()
        {
            if (Red == null || Red.y == 0 || Green.y == 0 || Blue.y == 0)
            {
                return;
            }
            calculator.PopuluateSecondaries();
            if (CalculateYn)
            {
                calculator.PopulateYn();
            }
            calculator.UpdateMatrix();
            OnPropertyChanged("Gamut");
        }

        public SingleColorTarget GetColorInfo(CalAppPlatform.GamutColor color)
        {
            switch (color)
            {
                case CalAppPlatform.GamutColor.Red: return Red;
                case CalAppPlatform.GamutColor.Green: return Green;
                case CalAppPlatform.GamutColor.Blue: return Blue;
                case CalAppPlatform.GamutColor.Cyan: return Cyan;
                case CalAppPlatform.GamutColor.Magenta: return Magenta;
                case CalAppPlatform.GamutColor.Yellow: return Yellow;
                case CalAppPlatform.GamutColor.White:
                    return new SingleColorTarget(null, CalAppPlatform.GamutColor.White, White.x, White.y, White.Yn);
                default: return null;
            }
        }

        /// <summary>
        /// Relative XYZ (white Y = 1) of a linear RGB through the inverse of the gamut's XYZ-to-RGB rows (R, G, B).
        /// </summary>
        public IXnYnZn GetXYZ(LinearRGB linearRGB)
        {
            var m = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfArray(new double[,] {
                { R.X, R.Y, R.Z }, { G.X, G.Y, G.Z }, { B.X, B.Y, B.Z } });
            var xyz = m.Solve(MathNet.Numerics.LinearAlgebra.Vector<double>.Build.DenseOfArray(new[] { linearRGB.LinearRed, linearRGB.LinearGreen, linearRGB.LinearBlue }));
            return new XnYnZn(xyz[0], xyz[1], xyz[2]);
        }

        /// <summary>
        /// The matrix can be used once the primaries are set.
        /// </summary>
        public bool IsValid
        {
            get { return Red.y > 0 && Green.y > 0 && Blue.y > 0; }
        }

        /// <summary>
        /// XYZ relative to white (Y = 1) of a linear RGB; maxY plays no part in a matrix gamut.
        /// </summary>
        public IXnYnZn GetXYZ(LinearRGB linearRGB, double maxY)
        {
            return GetXYZ(linearRGB);
        }

        /// <summary>
        /// Linear RGB of a relative XYZ through the gamut's XYZ-to-RGB rows (R, G, B).
        /// </summary>
        public LinearRGB GetRGB(IXnYnZn xyz)
        {
            return new LinearRGB(R.X * xyz.Xn + R.Y * xyz.Yn + R.Z * xyz.Zn, G.X * xyz.Xn + G.Y * xyz.Yn + G.Z * xyz.Zn, B.X * xyz.Xn + B.Y * xyz.Yn + B.Z * xyz.Zn);
        }

        public XML_CalGamut GetXMLData()
        {
            return new XML_CalGamut()
            {
                Key = GamutName,
                DisplayString = GamutName,
                Temp = Temp.ToString(),
                Edit = Editable.ToString(),
                CalculateYn = CalculateYn,
                IsDolbyVision = IsDolbyVision,
                GamutPrimaries = Primaries.PrimaryType,
                GammaFormula = GammaFormula,
                Gamut3DLUT = Gamut3DLUT,
                MetaData = MetaData,
                Coord = new XML_SingleColorTarget[] { White.GetXMLData(), Red.GetXMLData(), Green.GetXMLData(), Blue.GetXMLData(), Cyan.GetXMLData(), Magenta.GetXMLData(), Yellow.GetXMLData() },
                Matrix = new XML_RGBMatrixRow[] { R.GetXMLData(), G.GetXMLData(), B.GetXMLData() }
            };
        }

        public static CalGamut GetD65()
        {
            return new CalGamut("D65, HD BT.709", true, false, null);
        }

        public static CalGamut GetProPhoto()
        {
            var gamut = new CalGamut("ProPhoto", true, false, null);
            gamut.GamutCopyInProgress = true;
            gamut.White.WhitePointType = WhitePointTargets.D50;
            gamut.Primaries = GamutPrimarySet.ProPhoto;
            gamut.GamutCopyInProgress = false;
            return gamut;
        }

        void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void Dispose()
        {
            PropertyChanged = null;
        }

        public override string ToString()
        {
            return GamutName;
        }
    }

    /// <summary>
    /// Serialized form of a CalGamut.
    /// </summary>
    public class XML_CalGamut
    {
        [XmlAttribute]
        public string Key { get; set; }
        [XmlAttribute]
        public string DisplayString { get; set; }
        [XmlAttribute]
        public string Temp { get; set; }
        [XmlAttribute]
        public string Edit { get; set; }
        [XmlAttribute]
        public bool CalculateYn { get; set; } = true;
        [XmlAttribute]
        public bool IsDolbyVision { get; set; }
        [XmlAttribute]
        public GamutPrimaryTypes GamutPrimaries { get; set; } = GamutPrimaryTypes.Custom;
        [XmlElement]
        public XML_GammaFormula GammaFormula { get; set; }
        [XmlElement]
        public Gamut3DLut_XML Gamut3DLUT { get; set; }
        [XmlArray]
        public XmlKeyValueNode[] MetaData { get; set; }
        [XmlArray]
        public XML_SingleColorTarget[] Coord { get; set; }
        [XmlArray]
        public XML_RGBMatrixRow[] Matrix { get; set; }
    }
}
