/*
 * Defines the shapes that XmlSerializer reads and writes for calibration results. XML_CalData
 * holds one XML_CalDataSet per kind of measurement. Each set carries arrays of XYZ readings,
 * spectra and flattened uniformity grids. Members the serializer cannot write directly are exposed
 * through public string or flat-array members that convert on get and set. Those members are the
 * run type, the alignment point list and the two-dimensional grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CalAppPlatform;

namespace Cal.CalIO
{
    public class XML_CalDataSet
    {
        [XmlIgnore()]
        internal List<int> AlignmentPoints { get; set; } = new List<int>();
        /// <summary>
        /// XmlSerializer writes only public members, so this internal field is carried by the
        /// public RunTypeKey property.
        /// </summary>
        internal RunType DataRunType;
        [XmlArrayItem()]
        public XML_DataSet_XYZData[] Data = new XML_DataSet_XYZData[0];
        [XmlArrayItem()]
        public XML_DataSet_SpectrumData[] SpectrumData = new XML_DataSet_SpectrumData[0];
        [XmlElement("Rows")]
        public int Rows;
        [XmlElement("Cols")]
        public int Cols;

        /// <summary>
        /// XmlSerializer cannot handle a two-dimensional array, so the grid is stored here and
        /// mirrored into FlatUniformityData by the Uniformity setter.
        /// </summary>
        private XML_CalDataSet[,] _Uniformity = new XML_CalDataSet[0, 0];
        [XmlArrayItem()]
        public XML_CalDataSet[] FlatUniformityData = new XML_CalDataSet[0];

        [XmlElement("RunType")]
        public string RunTypeKey { get { return DataRunType.ToString(); } set { RunType t = (RunType)Enum.Parse(typeof(RunType), value); DataRunType = t; } }

        [XmlElement("AlignmentPoints")]
        public string AlignmentPointsKey { get { return string.Join(",", AlignmentPoints); } 
            set
            {
                if(!string.IsNullOrWhiteSpace(value))
                {
                    // For example, the list 3, 7, 12 is written as "3,7,12". Reading it back
                    // appends those values to the existing list rather than replacing it. An empty
                    // item, as in "1,,2", makes int.Parse throw.
                    var valueList = value.ToString().Split(',').Select(i => int.Parse(i)).ToList();
                    if(valueList.Count > 0)
                    {
                        AlignmentPoints.AddRange(valueList);
                    }
                }
            }
        }

        [XmlIgnore()]
        public XML_CalDataSet[,] Uniformity { 
            get
            {
                return _Uniformity;
            }
            set
            {
                // When the value is null, Rows, Cols and FlatUniformityData keep their previous
                // values, but the stored grid still becomes null.
                if(value != null)
                {
                    this.Cols = value.GetLength(0);
                    this.Rows = value.GetLength(1);
                    FlatUniformityData = new XML_CalDataSet[this.Cols * this.Rows];

                    for (int col = 0; col < Cols; col++)
                    {
                        for (int row = 0; row < Rows; row++)
                        {
                            // Rows are laid out one after another. With Cols = 3, element [2, 1]
                            // goes to index 2 + 3 * 1 = 5.
                            int index = col + (Cols * row);
                            FlatUniformityData[index] = value[col, row];
                        }
                    }
                }

                this._Uniformity = value;
            }

        }

    }

    public class XML_DataSet_XYZData : IXYZ, IEquatable<IXYZ>
    {
        [XmlAttribute()]
        public DateTime ReadTime;
        [XmlElement()]
        public bool IsColorspaceIndex;
        [XmlElement()]
        public ulong Index;

        [XmlElement()]
        public double X { get; set; }
        [XmlElement()]
        public double Y { get; set; }
        [XmlElement()]
        public double Z { get; set; }

        /// <summary>
        /// Each read calls Formulas.xyz on the current X, Y and Z and keeps one of its three
        /// outputs, so nothing is cached.
        /// </summary>
        [XmlIgnore()]
        public double x { get { double x, y, z; Formulas.xyz(X, Y, Z, out x, out y, out z); return x; } }
        [XmlIgnore()]
        public double y { get { double x, y, z; Formulas.xyz(X, Y, Z, out x, out y, out z); return y; } }

        public XML_DataSet_XYZData()
        {

        }

        /// <summary>
        /// Any reading made through this constructor is marked as colorspace-indexed. A readTime
        /// left at default(DateTime) is taken as "not given" and replaced with the current local
        /// time.
        /// </summary>
        public XML_DataSet_XYZData(IXYZ rawData, ulong colorspaceIndex, DateTime readTime = new DateTime())
        {
            this.IsColorspaceIndex = true;
            this.Index = colorspaceIndex;
            this.ReadTime = readTime;

            if(readTime != new DateTime())
            {
                this.ReadTime = readTime;
            }
            else
            {
                this.ReadTime = System.DateTime.Now;
            }

            this.X = rawData.X;
            this.Y = rawData.Y;
            this.Z = rawData.Z;
        }

        /// <summary>
        /// Packs the three channel indexes into one ulong with Colorspace.EncodeRGB_Index, then
        /// defers to the constructor above.
        /// </summary>
        public XML_DataSet_XYZData(IXYZ rawData, UInt16 redIndex, UInt16 greenIndex, UInt16 blueIndex, DateTime readTime = new DateTime()) : this(rawData, Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex), readTime)
        {

        }

        /// <summary>
        /// Compares only X, Y and Z, by exact double equality with no tolerance; ReadTime and Index
        /// are ignored.
        /// </summary>
        public bool Equals(IXYZ other)
        {
            if(other == null)
            {
                return false;
            }
            else
            {
                return X == other.X && Y == other.Y && Z == other.Z;
            }
        }
        /// <summary>
        /// Decodes the packed Index on every read. It returns 0 when the reading is not
        /// colorspace-indexed, which cannot be told apart from a real index of 0.
        /// </summary>
        [XmlIgnore()]
        public UInt16 RedIndex
        {
            get
            {
                if (IsColorspaceIndex)
                {
                    UInt16 rIndex, gIndex, bIndex;
                    Colorspace.DecodeIndexRGB(Index, out rIndex, out gIndex, out bIndex);
                    return rIndex;
                }
                return 0;
            }
        }
        [XmlIgnore()]
        public UInt16 GreenIndex
        {
            get
            {
                if (IsColorspaceIndex)
                {
                    UInt16 rIndex, gIndex, bIndex;
                    Colorspace.DecodeIndexRGB(Index, out rIndex, out gIndex, out bIndex);
                    return gIndex;
                }
                return 0;
            }
        }
        [XmlIgnore()]
        public UInt16 BlueIndex
        {
            get
            {
                if (IsColorspaceIndex)
                {
                    UInt16 rIndex, gIndex, bIndex;
                    Colorspace.DecodeIndexRGB(Index, out rIndex, out gIndex, out bIndex);
                    return bIndex;
                }
                return 0;
            }
        }
        /// <summary>
        /// Builds a new XYZ from the current values on every access.
        /// </summary>
        [XmlIgnore()]
        public XYZ XYZ { get { return new XYZ(X, Y, Z);} }
    }

    public class XML_DataSet_SpectrumData
    {
        [XmlAttribute()]
        public DateTime ReadTime;
        [XmlElement()]
        public bool IsColorspaceIndex;
        [XmlElement()]
        public ulong Index;
        [XmlElement()]
        public double[] Nanometer = new double[0];
        [XmlElement()]
        public double[] Intesity = new double[0];

        /// <summary>
        /// The enum itself is not serialized; XML_Illuminant carries it as its name.
        /// </summary>
        [XmlIgnore()]
        public IlluminatTypes IlluminantType = IlluminatTypes.E;
        /// <summary>
        /// An unrecognised name is ignored, so IlluminantType keeps its previous value, which is E
        /// unless set earlier.
        /// </summary>
        [XmlElement()]
        public string XML_Illuminant { get { return IlluminantType.ToString(); } set { IlluminatTypes type; if (AppUtility.EnumTryParse<IlluminatTypes>(value, out type)) { IlluminantType = type; } } }
    }
    
    public class XML_HistoryDataSet
    {
        [XmlArrayItem()]
        public XML_HistoryDataPoint[] HistoryDataPoints = new XML_HistoryDataPoint[0];
    }
    
    public class XML_HistoryDataPoint
    {
        [XmlElement]
        public XML_HistoryColorspase ColorspaceData;
        [XmlAttribute()]
        public int PatternIndex;
        [XmlAttribute()]
        public ulong Index;
        [XmlAttribute()]
        public string Label;
        [XmlElement()]
        public XML_DataSet_XYZData Data = new XML_DataSet_XYZData();
        [XmlElement()]
        public XML_DataSet_SpectrumData SpectralData = new XML_DataSet_SpectrumData();
    }

    public class XML_HistoryColorspase
    {
        [XmlElement]
        public XML_Options_Data OptionsData;
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MinZ { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
        public double MaxZ { get; set; }
        public double White_X { get; set; }
        public double White_Y { get; set; }
        public double White_Z { get; set; }
        public int PeakBit { get; set; }
        public bool UsesNativeGammaOption { get; set; }
        /// <summary>
        /// No initializer is given, so both gamma lists stay null until assigned or read from XML.
        /// </summary>
        public List<double> NativeGammaStim { get; set; }
        public List<double> NativeGammaMeasured { get; set; }
    }

    /// <summary>
    /// Each measurement kind gets its own data set, and every one stays null unless assigned.
    /// </summary>
    public class XML_CalData
    {
        public XML_CalDataSet GrayscaleData;
        public XML_CalDataSet GamutData;
        public XML_CalDataSet SpectrumData;
        public XML_CalDataSet GamutLuminanceData;
        public XML_CalDataSet GamutSaturationData;
        public XML_CalDataSet CubeData;
        public XML_CalDataSet CGTData;
        public XML_CalDataSet ColorCheckerData;
        public XML_CalDataSet UniformityData;
        public XML_HistoryDataSet HistoryData;



        /// <summary>
        /// Second spelling of the same slot. Both properties read and write GrayscaleData, so a
        /// document using either element name fills the same field.
        /// </summary>
        public XML_CalDataSet GreyscaleData {
            get { return GrayscaleData; }
            set { GrayscaleData = value; }
        }
    }
}
