/*
 * Parses a file made of a text header of space-separated key/value lines, ended by an END_OF_MD
 * line, followed by packed 16-bit tables, and turns it into an XML_CalGamut with a custom 1D
 * curve, primaries and a 3D profile. The constructor fills the header dictionary, locates the
 * binary section by searching for the marker bytes, cuts it into consecutive DolbyVisionGR_LUT
 * tables, and builds the 1D curve from the table named GR1D. GetGamutXML then combines that curve
 * with the GR3D cube and a spline-filled gray ramp. DolbyVisionGR_Metadata separately re-reads
 * stored key/value nodes into typed properties for display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CalAppPlatform;
using MathNet.Numerics.Interpolation;
using System.Reflection;


namespace Cal.CalIO
{
    /// <summary>
    /// Callers get the whole parse at construction; any missing header key or malformed table
    /// throws from the constructor, and GetGamutXML can throw while validating the cube.
    /// </summary>
    public class DolbyVisionGoldenReference
    {
        /// <summary>
        /// Header keys are stored upper-cased; values keep their surrounding quotes, which the
        /// accessor properties strip.
        /// </summary>
        public Dictionary<string, string> MetaData = new Dictionary<string, string>();

        const string gr1D_Name = "GR1D";
        const string gr3D_Name = "GR3D";
        /// <summary>
        /// Marks the end of the text header; GetLutBytes searches for it followed by CRLF to find
        /// where the binary data begins.
        /// </summary>
        const string headerEnd = "END_OF_MD";

        public DolbyVisionGoldenReference(string path)
        {
            // Steps must run in this order: the header feeds LoadLuts (table count and per-table
            // keys), and gamutName must be set before Get1DData, which embeds it in the curve
            // name.
            filePath = path;

            using (StreamReader sr = new StreamReader(filePath))
            {
                string line = sr.ReadLine();

                // ReadLine removes the line terminator, so the marker line compares equal to
                // headerEnd; reaching end of file without the marker also stops the loop.
                while (line != null && line != headerEnd)
                {
                    int firstSpace = line.IndexOf(' ');
                    // Lines without a space, or starting with one, are skipped; a repeated key
                    // makes Dictionary.Add throw.
                    if (firstSpace > 0)
                    {
                        string key = line.Substring(0, firstSpace);
                        string data = line.Substring(firstSpace + 1, line.Length - (firstSpace + 1));

                        MetaData.Add(key.ToUpper(), data);

                    }

                    line = sr.ReadLine();
                }
            }

            byte[] allLutBytes = GetLutBytes();
            LoadLuts(allLutBytes);


            gamutName = "Dolby Vision " + Manufacturer + " " + Model;

            GammaFunction = Get1DData();


        }

        /// <summary>
        /// Each accessor throws KeyNotFoundException if the header lacked its key.
        /// </summary>
        public string Manufacturer
        {
            get
            {
                return MetaData[DV_GR_MetaData.D_MANUFACTURER.ToString()].Replace("\"", "");
            }
        }
        public string Model
        {
            get
            {
                return MetaData[DV_GR_MetaData.D_MODEL.ToString()].Replace("\"", "");
            }
        }
        public string Firmware
        {
            get
            {
                return MetaData[DV_GR_MetaData.D_FIRMWARE_VER.ToString()].Replace("\"", "");
            }
        }
        public string TimeStamp
        {
            get
            {
                return MetaData[DV_GR_MetaData.TIMESTAMP.ToString()].Replace("\"", "");
            }
        }

        /// <summary>
        /// Tables are read back to back: each one starts at the byte offset where the previous one
        /// ended, beginning at offset 0 of the data after the header.
        /// </summary>
        void LoadLuts(byte[] allBytes)
        {
            Luts = new List<DolbyVisionGR_LUT>();

            // Tables are numbered from 1 because their header keys are built as "LUT1_...",
            // "LUT2_..." and so on.
            int noLuts = int.Parse(MetaData[DV_GR_MetaData.NO_OF_LUTS.ToString()]);
            int lutEnd = 0;
            for (int i = 1; i <= noLuts; i++)
            {
                // lutEnd is read as the start offset before the constructor overwrites it through
                // the out parameter, which advances the cursor for the next table.
                DolbyVisionGR_LUT newLut = new DolbyVisionGR_LUT(i, MetaData, allBytes, lutEnd, out lutEnd);
                Luts.Add(newLut);
            }
        }

        byte[] GetLutBytes()
        {
            byte[] allFileBytes = File.ReadAllBytes(filePath);

            // The search pattern includes CRLF, so the header must end with Windows line endings
            // for the marker to match.
            byte[] startPattern = Encoding.ASCII.GetBytes(headerEnd + "\r\n");

            long pos;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {//look for the pattern once, then advance past the pattern
                // FindPosition returns the offset of the marker's first byte; adding the pattern
                // length moves to the first binary byte.
                pos = FindPosition(stream, startPattern) + startPattern.Length;
            }

            byte[] lutStart;
            using (BinaryReader reader = new BinaryReader(new FileStream(filePath, FileMode.Open, FileAccess.Read)))
            {
                long length = reader.BaseStream.Length - pos;
                reader.BaseStream.Seek(pos, SeekOrigin.Begin);
                // Everything from the end of the marker to the end of the file is returned as one
                // array for LoadLuts to slice.
                lutStart = reader.ReadBytes((int)length);
            }
            return lutStart;

        }

        /// <summary>
        /// Reads the stream in windows the size of the pattern; on a miss, PadLeftSequence finds
        /// how far the window can slide without skipping a possible match, so a pattern straddling
        /// two reads is still found. Disposing the BufferedStream also disposes the stream passed
        /// in.
        /// </summary>
        public static long FindPosition(Stream stream, byte[] byteSequence)
        {
            if (byteSequence.Length > stream.Length) return -1;

            byte[] buffer = new byte[byteSequence.Length];

            using (BufferedStream bs = new BufferedStream(stream, byteSequence.Length))
            {
                // Start reading the required number of bytes from the stream into the buffer and then seek for the match.
                while (bs.Read(buffer, 0, byteSequence.Length) == byteSequence.Length)
                {
                    if (byteSequence.SequenceEqual(buffer))
                    {
                        return bs.Position - byteSequence.Length;
                    }
                    else
                        bs.Position -= byteSequence.Length - PadLeftSequence(buffer, byteSequence);
                }
            }
            return -1;
        }
            
        /// <summary>
        /// Returns the smallest offset i at which the tail of the window equals the start of the
        /// pattern, or the window length when none does. Example with pattern ABC and window xAB:
        /// at i=1 the tail AB equals the head AB, so 1 is returned and FindPosition backs up two
        /// bytes to reread from A.
        /// </summary>
        private static int PadLeftSequence(byte[] bytes, byte[] seqBytes)
        {
            int i = 1;
            for (; i < bytes.Length; i++)
            {
                int remainingBytes = bytes.Length - i;
                byte[] p1 = new byte[remainingBytes];
                byte[] p2 = new byte[remainingBytes];

                Array.Copy(bytes, i, p1, 0, remainingBytes);
                Array.Copy(seqBytes, p2, remainingBytes);

                if (p1.SequenceEqual(p2))
                    return i;
            }
            return i;
        }


        /// <summary>
        /// Filled once by LoadLuts in header order; Get1DData and Build_3D look tables up by name
        /// and throw if GR1D or GR3D is absent.
        /// </summary>
        List<DolbyVisionGR_LUT> Luts;
        /// <summary>
        /// Built once in the constructor and reused by Add1DLutData.
        /// </summary>
        XML_GammaDescription GammaFunction;
        string filePath;


        string gamutName;

        /// <summary>
        /// Samples the second value of every GR1D entry, converted from PQ fraction to nits,
        /// against an evenly spaced stimulus. For example, with 4096 entries entry 1 has stim
        /// 1/4095. Entry 0 (stim 0) is left out, so the curve starts at the first nonzero stimulus.
        /// </summary>
        XML_GammaDescription Get1DData()
        {
            XML_GammaDescription gamma = new XML_GammaDescription() { name = gamutName + " EOTF", IsAbsoluteLuminance = true, editable = false };

            DolbyVisionGR_LUT gr1D = Luts.First((DolbyVisionGR_LUT lut) => { return lut.Name == gr1D_Name; });

            for (int i = 0; i < gr1D.Entries; i++)
            {
                double stim = i / (gr1D.Entries - 1d);
                int yNdx = i * gr1D.ValuesPerEntry + 1;

                if (stim > 0)
                    gamma.points.Add(new XML_GammaDescription_Point() { stim = stim, yn = Gamma_ST2084.PQPercToNits(gr1D.Values[yNdx]) });
            }

            return gamma;
        }

        /// <summary>
        /// Builds a fresh object on every call; Build_3D runs its validation each time and may
        /// throw.
        /// </summary>
        public XML_CalGamut GetGamutXML()
        {
            XML_CalGamut gamutData = new XML_CalGamut();

            gamutData.Key = Manufacturer + "_" + Model + "_" + Firmware + "_" + TimeStamp;
            gamutData.DisplayString = gamutName;
            gamutData.Temp = false.ToString();
            gamutData.Edit = false.ToString();
            gamutData.GamutPrimaries = GamutPrimaryTypes.Unknown;
            gamutData.CalculateYn = true;
            gamutData.IsDolbyVision = true;

            List<XmlKeyValueNode> metadata = new List<XmlKeyValueNode>();

            // Copies the header key/value pairs as stored, upper-cased keys and quoted values
            // included.
            foreach (var field in MetaData)
                metadata.Add(new XmlKeyValueNode(field.Key, field.Value));

            gamutData.MetaData = metadata.ToArray();
            Add1DLutData(gamutData);

            Build_3D(gamutData);

            return gamutData;
        }

        private void Add1DLutData(XML_CalGamut gamutData)
        {
            XML_GammaFormula formula = new XML_GammaFormula();
            formula.CustomGammaFormula = GammaFunction;
            formula.GammaFormulaData = new List<XML_GammaFormula_Data>();
            // Sets the black compensation flag to true next to the custom curve.
            formula.GammaFormulaData.Add(new XML_GammaFormula_Data(XML_GammaFormula_Data.BlackCompKey, true.ToString()));
            formula.GammaFormulaName = GammaFormulas.CustomGamma.ToString();

            gamutData.GammaFormula = formula;
        }
        /// <summary>
        /// Creates one profile point per GR3D node, inserts interpolated gray points for every gray
        /// code the cube lacks, checks that the white ramp never decreases, and picks the red,
        /// green and blue points farthest from the white reference as primaries.
        /// </summary>
        private void Build_3D(XML_CalGamut gamutData)
        {
            Dictionary<ulong, Gamut3DLut_Point_XML> cubeData = new Dictionary<ulong, Gamut3DLut_Point_XML>();

            List<Gamut3DLut_Point_XML> red = new List<Gamut3DLut_Point_XML>();
            List<Gamut3DLut_Point_XML> green = new List<Gamut3DLut_Point_XML>();
            List<Gamut3DLut_Point_XML> blue = new List<Gamut3DLut_Point_XML>();
            List<Gamut3DLut_Point_XML> whiteRamp = new List<Gamut3DLut_Point_XML>();

            DolbyVisionGR_LUT gr3D = Luts.First((DolbyVisionGR_LUT lut) => { return lut.Name == gr3D_Name; });

            //padding
            List<ushort> pad = new List<ushort>();
            //this leaves the 65535 in as a tolerance
            for (int i = 0; i < gr3D.EntriesPerAxis; i++)
            {
                // Grid codes step by 1024 and the last node is forced to 65535; with 65 entries
                // per axis that gives 0, 1024, ..., 64512, 65535.
                pad.Add((ushort)(i == gr3D.EntriesPerAxis - 1 ? (double)ushort.MaxValue : i * 1024));
            }

            int valueIterator = 0;
            // Red varies fastest, then green, then blue, which is the order the table values are
            // consumed in through valueIterator.
            for (int blue_value = 0; blue_value < gr3D.EntriesPerAxis; blue_value++)
            {
                for (int green_value = 0; green_value < gr3D.EntriesPerAxis; green_value++)
                {
                    for (int red_value = 0; red_value < gr3D.EntriesPerAxis; red_value++)
                    {

                        int valueNdx = valueIterator * gr3D.ValuesPerEntry;

                        // Each node code uses the same rule as the grid points, so cube keys line
                        // up with GridPoints.
                        ushort dbR = (ushort)(red_value == gr3D.EntriesPerAxis - 1 ? ushort.MaxValue : red_value * 1024);
                        ushort dbG = (ushort)(green_value == gr3D.EntriesPerAxis - 1 ? ushort.MaxValue : green_value * 1024);
                        ushort dbB = (ushort)(blue_value == gr3D.EntriesPerAxis - 1 ? ushort.MaxValue : blue_value * 1024);

                        double PQ_X = gr3D.Values[valueNdx];
                        double PQ_Y = gr3D.Values[valueNdx + 1];
                        double PQ_Z = gr3D.Values[valueNdx + 2];

                        ulong index = ColorspacePublic.EncodeRGB_Index(dbR, dbG, dbB);
                        Gamut3DLut_Point_XML newPoint = new Gamut3DLut_Point_XML(index);
                        newPoint.PQ_X = PQ_X;
                        newPoint.PQ_Y = PQ_Y;
                        newPoint.PQ_Z = PQ_Z;

                        // Add throws if two nodes encode to the same index.
                        cubeData.Add(index, newPoint);

                        // The black node (0,0,0) matches all four tests, so it is the first point
                        // of every ramp after sorting.
                        if (dbR == dbG && dbG == dbB)
                            whiteRamp.Add(newPoint);

                        if (dbG == 0 && dbB == 0)
                            red.Add(newPoint);

                        if (dbR == 0 && dbB == 0)
                            green.Add(newPoint);

                        if (dbG == 0 && dbR == 0)
                            blue.Add(newPoint);

                        valueIterator++;


                    }
                }
            }


            //build third lut

            #region grays
            List<double> xGS = new List<double>();
            List<double> yGS = new List<double>();
            List<double> zGS = new List<double>();
            List<double> cubeGS = new List<double>();

            DolbyVisionGR_LUT gr1D = Luts.First((DolbyVisionGR_LUT lut) => { return lut.Name == gr1D_Name; });

            // Gray codes step by 16 with the last entry forced to 65535; with 4096 entries they
            // run 0, 16, ..., 65520, 65535. An entry lands on a cube node when its code is a
            // multiple of 1024, for example entry 64 at code 1024.
            for (int i = 0; i < gr1D.EntriesPerAxis; i++)
            {
                int iValueNdx = i * gr1D.ValuesPerEntry;

                ushort iIndex = (ushort)(i == gr1D.EntriesPerAxis - 1 ? (double)ushort.MaxValue : i * 16.0);
                ulong val = ColorspacePublic.EncodeRGB_Index(iIndex, iIndex, iIndex);
                double x = gr1D.Values[iValueNdx];
                double y = gr1D.Values[iValueNdx + 1];
                double z = gr1D.Values[iValueNdx + 2];

                // Only interior gray entries are checked, because the check reads the previous and
                // next entries; the first and last have no neighbour on one side.
                if (cubeData.ContainsKey(val) && i != 0 && i != gr1D.EntriesPerAxis - 1)
                {//add if cubeValue doesnt interfere
                    Gamut3DLut_Point_XML cValue = cubeData[val];
                    // Offsets -3..-1 and +3..+5 reach the neighbouring entries' three values when
                    // each entry holds three values; all are scaled to 0..65535 and rounded before
                    // comparing.
                    ushort lowerX = (ushort)Math.Round(gr1D.Values[iValueNdx - 3] * ushort.MaxValue);
                    ushort midX = (ushort)Math.Round(cValue.PQ_X * ushort.MaxValue);
                    ushort upperX = (ushort)Math.Round(gr1D.Values[iValueNdx + 3] * ushort.MaxValue);

                    ushort lowerY = (ushort)Math.Round(gr1D.Values[iValueNdx - 2] * ushort.MaxValue);
                    ushort midY = (ushort)Math.Round(cValue.PQ_Y * ushort.MaxValue);
                    ushort upperY = (ushort)Math.Round(gr1D.Values[iValueNdx + 4] * ushort.MaxValue);

                    ushort lowerZ = (ushort)Math.Round(gr1D.Values[iValueNdx - 1] * ushort.MaxValue);
                    ushort midZ = (ushort)Math.Round(cValue.PQ_Z * ushort.MaxValue);
                    ushort upperZ = (ushort)Math.Round(gr1D.Values[iValueNdx + 5] * ushort.MaxValue);

                    // A cube value passes when it lies between the two neighbouring gray values,
                    // ends included; otherwise the cube and gray tables are judged inconsistent
                    // and the build stops.
                    bool validX = (lowerX <= midX && !(midX > upperX));
                    bool validY = (lowerY <= midY && !(midY > upperY));
                    bool validZ = (lowerZ <= midZ && !(midZ > upperZ));

                    if (!validX || !validY || !validZ)
                        throw new Exception(string.Format("Grayscale and Cube data points don't line up at index cube {0}, GS {1}",
                            iIndex, i));
                }
                //get data to grayscale lut
                xGS.Add(iIndex);
                yGS.Add(x);
                zGS.Add(y);
                cubeGS.Add(z);


            }

            // One linear spline per channel maps gray code to value, so every code from 0 to 65535
            // can be filled.
            LinearSpline xInterpolator = LinearSpline.Interpolate(xGS, yGS);
            LinearSpline yInterpolator = LinearSpline.Interpolate(xGS, zGS);
            LinearSpline zInterpolator = LinearSpline.Interpolate(xGS, cubeGS);

            //build 1d lut via splines
            for (int i = 0; i <= ushort.MaxValue; i++)
            {
                ulong iIndex = ColorspacePublic.EncodeRGB_Index((ushort)i, (ushort)i, (ushort)i);

                double x = xInterpolator.Interpolate(i);
                double y = yInterpolator.Interpolate(i);
                double z = zInterpolator.Interpolate(i);

                Gamut3DLut_Point_XML iWhitePoint = new Gamut3DLut_Point_XML(iIndex);
                iWhitePoint.PQ_X = x;
                iWhitePoint.PQ_Y = y;
                iWhitePoint.PQ_Z = z;

                //interpolated data never replaces cube data
                if (!cubeData.ContainsKey(iIndex))
                    cubeData.Add(iIndex, iWhitePoint);

            }
            #endregion grays

            #region sortAndCorrect

            //sort and verify cube should be ok.
            whiteRamp = whiteRamp.OrderBy((Gamut3DLut_Point_XML val) => { return val.RedIndex; }).ToList();
            // Each primary list is sorted by its own channel index so it runs from black to full
            // drive; the white ramp sorts by red, which equals the other channels on a gray point.
            red = red.OrderBy((Gamut3DLut_Point_XML val) => { return val.RedIndex; }).ToList();
            green = green.OrderBy((Gamut3DLut_Point_XML val) => { return val.GreenIndex; }).ToList();
            blue = blue.OrderBy((Gamut3DLut_Point_XML val) => { return val.BlueIndex; }).ToList();

            //verify whiteRamping is constantly increasing
            double lastY = 0;
            // Checks pt.Y in ramp order; equal neighbours are allowed, and any drop throws.
            foreach (Gamut3DLut_Point_XML pt in whiteRamp)
            {
                if (pt.Y < lastY)
                    throw new Exception("white ramp is not constantly increasing");

                lastY = pt.Y;

            }

            #endregion
            #region colorData
            // get extreme color points
            double maxDistR = 0;
            double maxDistG = 0;
            double maxDistB = 0;

            double maxDistRX = 0;
            double maxDistRY = 0;

            double maxDistGX = 0;
            double maxDistGY = 0;

            double maxDistBX = 0;
            double maxDistBY = 0;

            // Indexing green and blue with red's count relies on each list holding one point per
            // axis entry, which the cube loop guarantees.
            for (int i = 0; i < red.Count; i++)
            {
                // Distance is measured from (.3127, .329), the D65 white point in CIE xy, to each
                // point's x,y pair; the farthest point on each ramp becomes that primary.
                double iDistR = Formulas.LineDistance(new PointD(.3127, .329), new PointD(red[i].x, red[i].y));
                if (iDistR > maxDistR)
                {

                    maxDistR = iDistR;
                    maxDistRX = red[i].x;
                    maxDistRY = red[i].y;
                }

                double iDistG = Formulas.LineDistance(new PointD(.3127, .329), new PointD(green[i].x, green[i].y));
                if (iDistG > maxDistG)
                {

                    maxDistG = iDistG;
                    maxDistGX = green[i].x;
                    maxDistGY = green[i].y;
                }

                double iDistB = Formulas.LineDistance(new PointD(.3127, .329), new PointD(blue[i].x, blue[i].y));
                if (iDistB > maxDistB)
                {

                    maxDistB = iDistB;
                    maxDistBX = blue[i].x;
                    maxDistBY = blue[i].y;
                }
            }

            // After sorting, the last white-ramp point is full-drive gray and supplies the white
            // target and the maximum level; the first (black) supplies the minimum.
            double bPQ_X = whiteRamp.Last().x;
            double bPQ_Y = whiteRamp.Last().y;
            double bPQ_Z = Gamma_ST2084.PQPercToNits(whiteRamp.Last().Y);//recover absolute Y value
            double bMinPQ = Gamma_ST2084.PQPercToNits(whiteRamp.First().Y);
            #endregion

            gamutData.Coord = new XML_SingleColorTarget[]
            {   new XML_SingleColorTarget(){ Key="White", WhitePointType=WhitePointTargets.Custom,x=bPQ_X,y=bPQ_Y},
                new XML_SingleColorTarget(){Key="Red",x=maxDistRX,y=maxDistRY},
                new XML_SingleColorTarget(){Key="Green",x=maxDistGX,y=maxDistGY},
                new XML_SingleColorTarget(){Key="Blue",x=maxDistBX,y=maxDistBY}
            };

            gamutData.Gamut3DLUT = new Gamut3DLut_XML()
            {
                GridPoints = pad.ToArray(),
                ProfileData = cubeData.Values.ToArray(),
                IsAbsolute = true,
                MinY = bMinPQ,
                MaxY = bPQ_Z
            };


        }
    }

    /// <summary>
    /// Holds one table cut from the binary section: its header-described shape plus the raw bytes
    /// and their values normalised to 0..1.
    /// </summary>
    public class DolbyVisionGR_LUT
    {

        public string Name { get; private set; }
        public string ColorSpace { get; private set; }
        public string LutType { get; private set; }
        public string Format { get; private set; }
        public byte[] LutBytes { get; private set; }
        public int EntriesPerAxis { get; private set; }
        public int BytesPerValue { get; private set; }
        public int ValuesPerEntry { get; private set; }
        public int Entries { get; private set; }
        public double[] Values { get; private set; }

        /// <summary>
        /// Reads keys LUTn_NAME, LUTn_OUTPUT_COLOR_SPACE and so on for table n, then copies exactly
        /// Entries × ValuesPerEntry × BytesPerValue bytes starting at lutStart and reports the
        /// following offset through lutEnd.
        /// </summary>
        public DolbyVisionGR_LUT(int lut, Dictionary<string, string> metaData, byte[] allLutBytes, int lutStart, out int lutEnd)
        {
            string baseLutName = "LUT" + lut + "_";

            Name = metaData[baseLutName + DV_GR_LutMetatDataParts.NAME.ToString()].Replace("\"", "");
            ColorSpace = metaData[baseLutName + DV_GR_LutMetatDataParts.OUTPUT_COLOR_SPACE.ToString()].Replace("\"", "");
            LutType = metaData[baseLutName + DV_GR_LutMetatDataParts.LUT_TYPE.ToString()].Replace("\"", "");
            Format = metaData[baseLutName + DV_GR_LutMetatDataParts.LUT_FORMAT.ToString()].Replace("\"", "");
            EntriesPerAxis = int.Parse(metaData[baseLutName + DV_GR_LutMetatDataParts.LUT_SIZE.ToString()]);

            // TABLESIZE holds two numbers separated by spaces: the entry count, then the values
            // per entry.
            string[] tableDataStr = metaData[baseLutName + DV_GR_LutMetatDataParts.LUT_TABLESIZE.ToString()].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            Entries = int.Parse(tableDataStr[0]);
            ValuesPerEntry = int.Parse(tableDataStr[1]);

            BytesPerValue = 0;
            // uINT16 is the only accepted format; anything else throws before any bytes are read.
            if (Format == "uINT16")
                BytesPerValue = 2;
            else
                throw new ArgumentOutOfRangeException("Format", "Unkown data format");


            // For example, 4096 entries of 3 values at 2 bytes each take 24576 bytes.
            int valueCount = Entries * ValuesPerEntry * BytesPerValue;
            LutBytes = new byte[valueCount];


            lutEnd = lutStart + LutBytes.Length;

            // ConstrainedCopy throws if the data after lutStart is shorter than the table, so a
            // truncated file fails here.
            Array.ConstrainedCopy(allLutBytes, lutStart, LutBytes, 0, LutBytes.Length);



            if (Format == "uINT16")
                Populate_UInt16();
            else
                throw new ArgumentOutOfRangeException("Format", "Unkown data format");

        }



        /// <summary>
        /// Each pair of bytes is read with BitConverter in the machine's byte order and divided by
        /// 65535, so 0 maps to 0.0 and 65535 to 1.0.
        /// </summary>
        void Populate_UInt16()
        {
            Values = new double[LutBytes.Length / 2];
            for (int i = 0; i < LutBytes.Length; i += 2)
            {
                ushort rawValue = BitConverter.ToUInt16(LutBytes, i);
                Values[i / 2] = (double)rawValue / ushort.MaxValue;
            }


        }
    }

    /// <summary>
    /// Rebuilds typed display fields from stored key/value nodes, such as those GetGamutXML writes,
    /// keeping the raw pairs for round-tripping.
    /// </summary>
    public class DolbyVisionGR_Metadata
    {
        public DateTime TimeStamp { get; private set; }

        public string Manufacturer { get; private set; }
        public string Model { get; private set; }
        public string Firmware { get; private set; }

        public string ReferenceMode { get; private set; }

        public string PatternSizeName { get; private set; }
        public string PatternSizeValue { get; private set; }

        /// <summary>
        /// Static and unused in this class.
        /// </summary>
        public static string PropertyPrefix = "DolbyGR_";

        public Dictionary<string, string> RawData { get; private set; }

        public DolbyVisionGR_Metadata(XmlKeyValueNode[] metaData)
        {
            // Defaults stay in place when the pattern keys are absent or cannot be parsed.
            PatternSizeName = "10%";
            PatternSizeValue = "10";

            RawData = new Dictionary<string, string>();
            // A null array leaves RawData empty and every string property null.
            if (metaData != null)
            {
                foreach (XmlKeyValueNode node in metaData)
                {
                    // Keys are upper-cased to match the enum names used for lookup; two keys
                    // differing only in case make Add throw, outside any try.
                    RawData.Add(node.Key.ToUpper(), node.Value);
                }

                if (RawData.ContainsKey(DV_GR_MetaData.D_MANUFACTURER.ToString()))
                    Manufacturer = RawData[DV_GR_MetaData.D_MANUFACTURER.ToString()].Replace("\"", "");

                if (RawData.ContainsKey(DV_GR_MetaData.D_MODEL.ToString()))
                    Model = RawData[DV_GR_MetaData.D_MODEL.ToString()].Replace("\"", "");

                if (RawData.ContainsKey(DV_GR_MetaData.D_FIRMWARE_VER.ToString()))
                    Firmware = RawData[DV_GR_MetaData.D_FIRMWARE_VER.ToString()].Replace("\"", "");

                if (RawData.ContainsKey(DV_GR_MetaData.D_REFERENCE_MODE.ToString()))
                    ReferenceMode = RawData[DV_GR_MetaData.D_REFERENCE_MODE.ToString()].Replace("\"", "").Replace("_", " ");

                try
                {
                    if (RawData.ContainsKey(DV_GR_MetaData.TIMESTAMP.ToString()))
                    {
                        // Expects "year month day hour minute" separated by single spaces; a parse
                        // error is logged and TimeStamp keeps its default value.
                        var dateData = RawData[DV_GR_MetaData.TIMESTAMP.ToString()].Split(new char[] { ' ' });
                        int year = int.Parse(dateData[0]);
                        int month = int.Parse(dateData[1]);
                        int day = int.Parse(dateData[2]);
                        int hour = int.Parse(dateData[3]);
                        int minute = int.Parse(dateData[4]);

                        TimeStamp = new DateTime(year, month, day, hour, minute, 0);
                    }
                }
                catch (Exception ex) { AppLogger.WriteExceptionMessage(ex); }

                try
                {
                    if (RawData.ContainsKey(DV_GR_MetaData.T_PATTERN_TYPE.ToString()))
                    {//assuming this data is always present
                        // Pattern data is used only when both the type and size keys are present.
                        if (RawData.ContainsKey(DV_GR_MetaData.T_PATTERN_SIZE.ToString()))
                        {
                            string patType = RawData[DV_GR_MetaData.T_PATTERN_TYPE.ToString()].Replace("\"", "");
                            double patSize = double.Parse(RawData[DV_GR_MetaData.T_PATTERN_SIZE.ToString()]);
                            switch (patType.ToLower())
                            {
                                case "area":
                                    // An area size is rounded; for example 25.4 gives "25%" and
                                    // "25".
                                    PatternSizeName = Math.Round(patSize).ToString() + "%";
                                    int patInt = (int)Math.Round(patSize);
                                    PatternSizeValue = patInt.ToString();
                                    break;
                                case "load":
                                    PatternSizeName = "L" + Math.Round(patSize).ToString();
                                    // A load size is squared as a fraction and scaled to a
                                    // percentage; for example 50 gives name "L50" and value
                                    // round(0.5 × 0.5 × 100) = 25.
                                    patInt = (int)Math.Round((patSize / 100) * (patSize / 100) * 100);//snapshot says this is in load illum, need in area for cal file name
                                    PatternSizeValue = patInt.ToString();
                                    break;
                                default:
                                    // The throw is caught below and logged, so an unknown type
                                    // leaves the defaults in place.
                                    throw new ArgumentOutOfRangeException(DV_GR_MetaData.T_PATTERN_TYPE.ToString(), "T_PATTERN_TYPE not understood " + patType + ".");
                            }
                        }
                    }
                }
                catch (Exception ex) { AppLogger.WriteExceptionMessage(ex); }

            }
        }

        /// <summary>
        /// Returns the raw pairs with upper-cased keys as stored; the typed properties are not
        /// written back.
        /// </summary>
        public XmlKeyValueNode[] GetXML()
        {
            List<XmlKeyValueNode> data = new List<XmlKeyValueNode>();

            foreach (var pair in RawData)
                data.Add(new XmlKeyValueNode(pair.Key, pair.Value));

            return data.ToArray();
        }

        /// <summary>
        /// Lists the public properties except RawData, so callers can show every typed field;
        /// reflection does not promise any particular order.
        /// </summary>
        public static List<PropertyInfo> GetDataProperties()
        {
            List<PropertyInfo>  props = typeof(DolbyVisionGR_Metadata).GetProperties().ToList();

            RemoveProp(props, "RawData");

            return props;
        }
        static private void RemoveProp(List<PropertyInfo> props, string name)
        {
            // First throws if no property has the given name.
            var d = props.First((PropertyInfo prop) => { return prop.Name == name; });

            props.Remove(d);
        }


    }



}
