/*
 * Renders CIE chromaticity diagrams (xy, u'v', ab, and the ab ring view) into 32-bit ARGB bitmaps,
 * and keeps the spectral-locus and gamut outlines they are drawn from. The xy and u'v' outlines
 * are built once, from single-wavelength spectra, into static DataTables and closed point lists.
 * The ab outline is rebuilt whenever a differently named GamutVolume is drawn. A background
 * request runs CreateBackground on a worker task. It splits each outline into a left and a right
 * chain, scans pixel rows bottom-up, and works out which columns each chain crosses on that row.
 * Pixels in those columns are coverage-blended, pixels outside the target area are dimmed, and the
 * finished byte buffer is copied into the Bitmap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using CalAppTypes = CalAppPlatform;
using System.Linq;
using Cal.CalIO.ColorSpace;

namespace Cal.CalIO
{
    /// <summary>
    /// Static holder for the outline tables and the drawing routines; the static constructor builds
    /// the xy/u'v' tables, so those exist before any member is first used.
    /// </summary>
    public static class GamutBounds
    {
        /// <summary>
        /// Converts xy or u'v' chart coordinates to RGB for each pixel in BackgroundDrawWork;
        /// shared by all callers.
        /// </summary>
        private static RGBMatrix rgbM = new RGBMatrix(new ColorSystem());
        /// <summary>
        /// Outline tables, filled lazily: the xy/u'v' ones by InitGamutTables and the ab ones by
        /// PopulateAbTable; each Arc table holds the raw points and each Top list the same points
        /// closed back to the first.
        /// </summary>
        private static DataTable xyArcTable = null;
        private static DataTable uvArcTable = null;
        private static DataTable abArcTable = null;
        private static List<PointF> xyTopTable = null;
        private static List<PointF> uvTopTable = null;
        private static List<PointF> abTopTable = null;

        /// <summary>
        /// 2^16 = 65536 entries, so a 16-bit linear value indexes GammaLookup directly.
        /// </summary>
        public static readonly int lookupBitDepth = (int)Math.Pow(2, 16);
        /// <summary>
        /// Holds only zeros until Init runs; Init then fills it with the 8-bit encoded value for
        /// each 16-bit linear input.
        /// </summary>
        public static byte[] GammaLookup = new byte[lookupBitDepth];

        private static object BBLocker = new object();
        /// <summary>
        /// Guards the one-time build of the xy and u'v' tables in InitGamutTables.
        /// </summary>
        private static object BuildTableLocker = new object();
        /// <summary>
        /// Guards abArcTable, abTopTable and _lastGamutVolumeAbArcTable together, so the ab table
        /// and the name it was built for always change as one.
        /// </summary>
        private static object arcTableLock = new object();
        /// <summary>
        /// Name of the GamutVolume the current ab tables were built from; CreateBackground rebuilds
        /// them only when the drawn volume's name differs, so two volumes with the same name share
        /// one table.
        /// </summary>
        private static string _lastGamutVolumeAbArcTable = null;

        /// <summary>
        /// The ring view maps a surface L of 0..100 onto 40..105 so that rings never render near
        /// black; see BackgroundGamutRingsWork.
        /// </summary>
        private static double normStart = 40;
        private static double normEnd = 105;

        /// <summary>
        /// Builds the xy and u'v' outline tables before any static member can be reached.
        /// </summary>
        static GamutBounds()
        {
            InitGamutTables();
        }

        /// <summary>
        /// Repeats the table build, which does nothing once the tables exist, and fills
        /// GammaLookup; callers that read GammaLookup must call this first.
        /// </summary>
        public static void Init()
        {
            InitGamutTables();

            // Each index i maps to the linear value i/65535, so the loop covers 0 up to just below
            // 1; for example i = 32767 encodes about 0.5.
            for (int i = 0; i < lookupBitDepth - 1; i++)
            {
                var sR = Gamma_sRGB.sRGB_Encode((double)i / (lookupBitDepth - 1));
                GammaLookup[i] = (byte)Math.Round(sR * 255);
            }
            // The top entry is pinned to 255 rather than computed, so full linear input always
            // gives full 8-bit output.
            GammaLookup[lookupBitDepth - 1] = 255;
        }


        /// <summary>
        /// Null only if the static build has not completed; the getter then triggers it. The ab
        /// getter further down cannot build anything this way, because InitGamutTables never fills
        /// the ab tables, so it stays null until PopulateAbTable runs.
        /// </summary>
        public static DataTable Cie_xy_ArcTable
        {
            get
            {
                if (xyArcTable == null)
                {
                    GamutBounds.InitGamutTables();
                }
                return xyArcTable;
            }
        }

        public static DataTable Cie_uv_ArcTable
        {
            get
            {
                if (uvArcTable == null)
                {
                    GamutBounds.InitGamutTables();
                }
                return uvArcTable;
            }
        }

        public static DataTable Cie_ab_ArcTable
        {
            get
            {
                if (abArcTable == null)
                {
                    GamutBounds.InitGamutTables();
                }
                return abArcTable;
            }
        }

        public static List<PointF> Cie_xy_TopTable
        {
            get
            {
                if (xyTopTable == null)
                {
                    GamutBounds.InitGamutTables();
                }
                return xyTopTable;
            }
        }

        public static List<PointF> Cie_uv_TopTable
        {
            get
            {
                if (uvTopTable == null)
                {
                    GamutBounds.InitGamutTables();
                }
                return uvTopTable;
            }
        }

        /// <summary>
        /// The closing line of the outline (line of purples), from the last point of the
        /// spectral arc back to its first.
        /// </summary>
        public static List<PointF> Cie_xy_BottomTable
        {
            // Counts on Cie_xy_TopTable ending with a copy of its first point, which
            // DataTableToPointList adds.
            get { return ClosingLine(Cie_xy_TopTable); }
        }

        public static List<PointF> Cie_uv_BottomTable
        {
            get { return ClosingLine(Cie_uv_TopTable); }
        }

        /// <summary>
        /// Returns the segment from the last spectral point back to the first; a closed outline of
        /// N+1 points yields points N-1 and 0, so at least two points are required.
        /// </summary>
        private static List<PointF> ClosingLine(List<PointF> closedOutline)
        {
            // The outline repeats its first point at the end, so the arc ends one before it.
            return new List<PointF> { closedOutline[closedOutline.Count - 2], closedOutline[0] };
        }

        public static List<PointF> AbTopTable
        {
            get
            {
                if (abTopTable == null)
                {
                    GamutBounds.InitGamutTables();
                }
                return abTopTable;
            }
        }

        /// <summary>
        /// Only xyArcTable is tested, so the xy and u'v' tables are built together in a single
        /// locked pass; the second check inside the lock stops a thread that waited on the lock
        /// from building them again.
        /// </summary>
        private static void InitGamutTables()
        {
            if (xyArcTable == null)
            {
                lock (BuildTableLocker)
                {
                    if (xyArcTable == null)
                    {
                        DataRow xyRow;

                        List<PointD> xyPoints;
                        List<PointD> uvPoints;
                        // Both outlines come from the same walk over wavelengths, so row i of the
                        // xy table and row i of the u'v' table describe the same wavelength.
                        Create_gamut_border(out xyPoints, out uvPoints);

                        xyArcTable = GetEmptyTable(CIEtypes_3D.xy, "xyArc");
                        foreach (PointD point in xyPoints)
                        {
                            xyRow = xyArcTable.NewRow();
                            xyRow["x"] = point.X;
                            xyRow["y"] = point.Y;
                            xyArcTable.Rows.Add(xyRow);
                        }

                        List<xyPoint> xyFinal = new List<xyPoint>();
                        xyTopTable = new List<PointF>();
                        // Adds a copy of the first point at the end, so xyTopTable is a closed
                        // polygon one point longer than xyArcTable.
                        DataTableToPointList(xyArcTable, CIEInfo.xy.XAxis, CIEInfo.xy.YAxis, ref xyFinal);
                        foreach (xyPoint point in xyFinal)
                        {
                            xyTopTable.Add(new PointF((float)point.X, (float)point.Y));
                        }

                        uvArcTable = GetEmptyTable(CIEtypes_3D.uv, "uvArc");
                        foreach (PointD point in uvPoints)
                        {
                            xyRow = uvArcTable.NewRow();
                            xyRow["u"] = point.X;
                            xyRow["v"] = point.Y;
                            uvArcTable.Rows.Add(xyRow);
                        }

                        xyFinal = new List<xyPoint>();
                        uvTopTable = new List<PointF>();
                        DataTableToPointList(uvArcTable, CIEInfo.uv.XAxis, CIEInfo.uv.YAxis, ref xyFinal);
                        foreach (xyPoint point in xyFinal)
                        {
                            uvTopTable.Add(new PointF((float)point.X, (float)point.Y));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the ab outline from the volume's hue boundary, replacing the old tables even
        /// when the volume is null or its boundary is empty. Those cases leave empty tables, with
        /// the name recorded so the same volume is not rebuilt again.
        /// </summary>
        public static void PopulateAbTable(GamutVolume gamutVolume)
        {
            lock (arcTableLock)
            {
                // Recorded first so that a null or empty volume still counts as built and
                // CreateBackground does not rebuild it on every call.
                _lastGamutVolumeAbArcTable = gamutVolume?.GamutName;
                abArcTable = GetEmptyTable(CIEtypes_3D.ab, gamutVolume?.GamutName);
                abTopTable = new List<PointF>();
                if (gamutVolume == null) return;

                if (gamutVolume.HueBoundary.Count == 0) return;

                foreach (var point in gamutVolume.HueBoundary)
                {
                    DataRow abRow = abArcTable.NewRow();
                    abRow["a"] = point.X;
                    abRow["b"] = point.Y;
                    abArcTable.Rows.Add(abRow);
                    // The table rows take the point's X/Y while the polygon takes its a/b members,
                    // both from the same boundary point.
                    abTopTable.Add(new PointF((float)point.a, (float)point.b));
                }
                // Repeats the first boundary point at the end so abTopTable is closed, as
                // DataTableToPointList does for the xy and u'v' lists.
                LPoint p = gamutVolume.HueBoundary[0];
                abTopTable.Add(new PointF((float)p.a, (float)p.b));
            }
        }

        /// <summary>
        /// Creates the two double columns named for the coordinate system; any other system, such
        /// as abRSS, gets a table with no columns.
        /// </summary>
        private static DataTable GetEmptyTable(CIEtypes_3D coordSystem, string tableName)
        {
            DataTable returnTable = new DataTable(tableName);
            if (coordSystem == CIEtypes_3D.xy)
            {
                returnTable.Columns.Add("x", typeof(double));
                returnTable.Columns.Add("y", typeof(double));
            }
            else if (coordSystem == CIEtypes_3D.uv)
            {
                returnTable.Columns.Add("u", typeof(double));
                returnTable.Columns.Add("v", typeof(double));
            }
            else if (coordSystem == CIEtypes_3D.ab)
            {
                returnTable.Columns.Add("a", typeof(double));
                returnTable.Columns.Add("b", typeof(double));
            }

            return returnTable;
        }

        /// <summary>
        /// Builds the spectral locus outline in xy and u'v' from single wavelength spectra
        /// </summary>
        public static bool Create_gamut_border(out List<PointD> xyOutline, out List<PointD> uvOutline)
        {
            // A 1 nm step gives one outline point per whole wavelength of the observer's range; a
            // range of 380 to 780 nm, for example, gives (780 - 380) / 1 + 1 = 401 points.
            decimal nmStep = 1;
            IColorMatchingFunction colorMatchingFunction = Formulas.GetColorMatchingFunction(ColorMatchingFunction.StandardObserver_2_Degree);
            int minNm = (int)colorMatchingFunction.Min_nm;
            int count = (int)Math.Round((decimal)((int)colorMatchingFunction.Max_nm - minNm) / nmStep + 1);

            double[] nmIncrements = new double[count];
            for (int index = 0; index < count; index++)
            {
                nmIncrements[index] = (double)(index * nmStep + minNm);
            }

            xyOutline = new List<PointD>();
            uvOutline = new List<PointD>();
            for (int position = 0; position < count; position++)
            {
                // Each pass builds a spectrum with intensity only at the current wavelength, so
                // its XYZ and chromaticity are those of that single wavelength, and the points
                // trace the spectral locus in wavelength order.
                double[] intensities = new double[count];
                intensities[position] = 200;
                SpectrumReadData spectrum = ConvertToSpectrumReadData(nmIncrements, intensities);

                double tristimulusX, tristimulusY, tristimulusZ;
                ColorMatching.CalculateXYZ(colorMatchingFunction, spectrum, out tristimulusX, out tristimulusY, out tristimulusZ);

                double chromaX, chromaY;
                // Only the chromaticity pair is kept from each conversion; the discarded third
                // output is not needed for the outline.
                Formulas.xyz(tristimulusX, tristimulusY, tristimulusZ, out chromaX, out chromaY, out _);
                double chromaU, chromaV;
                Formulas.Luv(tristimulusX, tristimulusY, tristimulusZ, out _, out chromaU, out chromaV);

                xyOutline.Add(new PointD(chromaX, chromaY));
                uvOutline.Add(new PointD(chromaU, chromaV));
            }
            // Returns true on every path; the outlines are returned through the out parameters.
            return true;
        }

        #region private methods
        /// <summary>
        /// Pairs each wavelength with its intensity under illuminant E; if the two arrays differ in
        /// length, the spectrum is returned with no data points at all.
        /// </summary>
        private static SpectrumReadData ConvertToSpectrumReadData(double[] nmIncrements, double[] incIntensity)
        {
            SpectrumDataSource newSpectrumData = new SpectrumDataSource(Illuminants.E);
            if (nmIncrements.Length == incIntensity.Length)
            {
                for (int position = 0; position < nmIncrements.Length; position++)
                {
                    double nmValue = nmIncrements[position];
                    double intensity = incIntensity[position];
                    newSpectrumData.SpectrumData.Add(new WaveLengthData(nmValue, intensity));
                }
            }
            return new SpectrumReadData(newSpectrumData);
        }

        private static string BackgroundName(CIEtypes_3D cieType, int size, decimal xStart, decimal xEnd, decimal yStart, decimal yEnd, DataTable targetsTable, string gamutIds)
        {
            StringBuilder builderForFileName = new StringBuilder();
            //Base parameters
            builderForFileName.Append(string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}", cieType.ToString(), size, xStart, xEnd, yStart, yEnd, gamutIds));

            //append target values
            CIEInfo current = new CIEInfo(cieType);
            string targetXname;
            string targetYname;
            if (cieType == CIEtypes_3D.ab || cieType == CIEtypes_3D.abRSS)
            {
                targetXname = "x";
                targetYname = "y";
            }
            else
            {
                targetXname = current.XAxis;
                targetYname = current.YAxis;
            }
            if (targetsTable != null)
            {
                foreach (DataRow row in targetsTable.Rows)
                {
                    builderForFileName.Append(string.Format("|{0}|{1}", row["target_" + targetXname].ToString(), row["target_" + targetYname].ToString()));
                }
            }

            return builderForFileName.ToString();
        }

        /// <summary>
        /// Builds a six-row table of target chromaticities, one row per primary and secondary,
        /// ordered Blue, Cyan, Green, Yellow, Red, Magenta to suit the polygon drawing. A null
        /// gamut gives an empty table with no columns.
        /// </summary>
        internal static DataTable SanatizeTargetDataTable(CalGamut gamutData)
        {
            if (gamutData == null) return new DataTable();

            DataTable tempTable = new DataTable();
            tempTable.TableName = gamutData.GamutName ?? "";
            tempTable.Columns.Add("Color", typeof(string));
            // Later code reads these columns as "target_x", "target_y" and "color"; DataTable
            // column lookup falls back to a case-insensitive match, so the mixed casing still
            // finds them.
            tempTable.Columns.Add("Target_x", typeof(double));
            tempTable.Columns.Add("Target_y", typeof(double));
            tempTable.Columns.Add("target_u", typeof(double));
            tempTable.Columns.Add("target_v", typeof(double));

            DataRow colorRow;
            // Insertion order is Red, Green, Blue, Magenta, Cyan, Yellow; the swap loop below
            // reorders it.
            CalAppTypes.GamutColor[] gamutColors = new CalAppTypes.GamutColor[] {
                CalAppTypes.GamutColor.Red,
                CalAppTypes.GamutColor.Green,
                CalAppTypes.GamutColor.Blue,
                CalAppTypes.GamutColor.Magenta,
                CalAppTypes.GamutColor.Cyan,
                CalAppTypes.GamutColor.Yellow
            };

            foreach (var gamutColor in gamutColors)
            {
                colorRow = tempTable.NewRow();
                SingleColorTarget info = gamutData.GetColorInfo(gamutColor);
                colorRow["Color"] = gamutColor.ToString();
                colorRow["Target_x"] = info.x;
                colorRow["Target_y"] = info.y;
                // u and v are derived from the target's XYZ values, while x and y are taken
                // directly from the target.
                Formulas.Luv(info.Xn, info.Yn, info.Zn, out _, out double test_u, out double test_v);
                colorRow["target_u"] = test_u;
                colorRow["target_v"] = test_v;
                tempTable.Rows.Add(colorRow);
            }
            tempTable.AcceptChanges();

            if (tempTable.Rows.Count == 0) return tempTable;

            // remove any empty rows
            List<DataRow> rowsToBeRemoved = new List<DataRow>();
            // Keeps only rows whose Color is one of the six expected names, so FindColorIndex
            // below can find each name.
            foreach (DataRow row in tempTable.Rows)
            {
                if (row["color"] == null || (row["color"] == DBNull.Value))
                {
                    rowsToBeRemoved.Add(row);
                    continue;
                }
                string rowName = (string)row["color"];
                if (rowName != "Blue" && rowName != "Cyan" && rowName != "Green" && rowName != "Yellow" && rowName != "Red" && rowName != "Magenta")
                {
                    rowsToBeRemoved.Add(row);
                }
            }
            foreach (DataRow row in rowsToBeRemoved)
            {
                tempTable.Rows.Remove(row);
            }
            // Ensure the sort order is correct so that they are in the order we expect them to be in for drawning
            string[] sortedColorNames = new string[] { "Blue", "Cyan", "Green", "Yellow", "Red", "Magenta" };

            // Selection by swapping puts each expected name into place i. Starting from
            // R,G,B,M,C,Y: Blue at 2 swaps with 0 giving B,G,R,M,C,Y; Cyan at 4 swaps with 1
            // giving B,C,R,M,G,Y; Green at 4 swaps with 2 giving B,C,G,M,R,Y; Yellow at 5 swaps
            // with 3 giving B,C,G,Y,R,M; Red and Magenta are then already in place.
            for (int i = 0; i < sortedColorNames.Length; i++)
            {
                int index = FindColorIndex(tempTable, sortedColorNames[i]);
                if (index != i)
                {
                    SwapRows(tempTable, i, index);
                }
            }

            return tempTable;
        }

        /// <summary>
        /// Returns the first row whose color equals colorName exactly, or -1 if there is none;
        /// SwapRows needs a valid index, so callers rely on each name being present.
        /// </summary>
        internal static int FindColorIndex(DataTable tempTable, string colorName)
        {
            for (int i = 0; i < tempTable.Rows.Count; i++)
            {
                string color = (string)tempTable.Rows[i]["color"];
                if (color == colorName) return i;
            }
            // return an index outside of the range of datarows to signify that the color wasn't found
            return -1;
        }

        /// <summary>
        /// Swaps two rows by copying their values into new rows, because a DataRow cannot be moved
        /// between positions directly.
        /// </summary>
        internal static void SwapRows(DataTable table, int row1Index, int row2Index)
        {
            if (row1Index == row2Index) return;

            // Values are copied before any removal, since removing a row detaches it and its
            // values can no longer be read through the collection.
            DataRow tempRow1 = table.NewRow();
            tempRow1.ItemArray = table.Rows[row1Index].ItemArray;
            DataRow tempRow2 = table.NewRow();
            tempRow2.ItemArray = table.Rows[row2Index].ItemArray;

            // The higher index is removed first so the lower index still points at its row.
            // Swapping 0 and 2 in [A,B,C]: remove 2 giving [A,B], remove 0 giving [B], insert C at
            // 0 giving [C,B], insert A at 2 giving [C,B,A].
            if (row1Index < row2Index)
            {
                table.Rows.Remove(table.Rows[row2Index]);
                table.Rows.Remove(table.Rows[row1Index]);
                table.Rows.InsertAt(tempRow2, row1Index);
                table.Rows.InsertAt(tempRow1, row2Index);
            }
            else
            {
                // Mirror of the branch above with the roles reversed: row1 is the higher index, so
                // it is removed first and its copy is inserted last.
                table.Rows.Remove(table.Rows[row1Index]);
                table.Rows.Remove(table.Rows[row2Index]);
                table.Rows.InsertAt(tempRow1, row2Index);
                table.Rows.InsertAt(tempRow2, row1Index);
            }
        }
        #endregion

        /// <summary>
        /// Draws the ring comparison of two volumes; no targets table is passed because the abRSS
        /// path does not use one.
        /// </summary>
        public static async Task<Image> GetCIEBackgroundCompareRings(CIEtypes_3D cieType, int size, decimal xStart, decimal xEnd, decimal yStart, decimal yEnd, GamutVolume outerGamut, GamutVolume innterGamut)
        {
            if (size == 0) return null;

            return await GetCIEBackground(cieType, size, xStart, xEnd, yStart, yEnd, null, true, outerGamut, innterGamut);
        }

        /// <summary>
        /// Converts the gamut's targets into the ordered six-row table before drawing, so the xy
        /// and u'v' paths always receive a non-null table.
        /// </summary>
        public static async Task<Image> GetCIEBackground(CIEtypes_3D cieType, int size, decimal xStart, decimal xEnd, decimal yStart, decimal yEnd, bool showTargetColorspaceArea, CalGamut gamut, GamutVolume gamutVolume)
        {
            if (size == 0) return null;

            DataTable targetsTable = GamutBounds.SanatizeTargetDataTable(gamut);
            return await GetCIEBackground(cieType, size, xStart, xEnd, yStart, yEnd, targetsTable, showTargetColorspaceArea, gamutVolume, null);
        }

        /// <summary>
        /// The background drawn at once, for a caller already off the UI thread, with the
        /// target colourspace's area shown.
        /// </summary>
        public static Bitmap GetCIEBackground(CIEtypes_3D cieType, int size, decimal xStart, decimal xEnd, decimal yStart, decimal yEnd, CalGamut gamut)
        {
            // .Result waits for the worker task to finish; CreateBackground produces a Bitmap on
            // every non-null path, so the cast succeeds whenever an image was drawn.
            return GetCIEBackground(cieType, size, xStart, xEnd, yStart, yEnd, true, gamut, null).Result as Bitmap;
        }

        /// <summary>
        /// Moves the whole pixel loop onto a thread-pool task, so the awaiting caller is not held
        /// up while the image is rendered.
        /// </summary>
        private async static Task<Image> GetCIEBackground(CIEtypes_3D cieType, int size, decimal xStart, decimal xEnd, decimal yStart, decimal yEnd, DataTable targetsTable, bool showTargetColorspaceArea, GamutVolume outerGamut, GamutVolume innerGamut = null)
        {
            return await Task.Run(() => CreateBackground(cieType, size, xStart, xEnd, yStart, yEnd, targetsTable, showTargetColorspaceArea, outerGamut, innerGamut));
        }

        /// <summary>
        /// Sizes the image, picks the outline for the coordinate system, fills a BGRA byte buffer
        /// through one of the two pixel loops, then copies the buffer into a new Bitmap. It returns
        /// null for a zero size or for a zero-width range on the shorter side.
        /// </summary>
        private async static Task<Image> CreateBackground(CIEtypes_3D cieType, int size, decimal xStart, decimal xEnd, decimal yStart, decimal yEnd, DataTable targetsTable, bool showTargetColorspaceArea, GamutVolume gamutVolume, GamutVolume innerGamut = null)
        {
            if (size == 0) return null;

            CIEInfo currentCIEInfo = new CIEInfo(cieType);

            int width = size, height = size;
            // size applies to the shorter axis and the longer one is scaled by the aspect ratio.
            // With x from 0 to 0.8, y from 0 to 0.9 and size 400, height = round(400 * 0.9 / 0.8)
            // = 450 and width stays 400.
            if (xEnd - xStart != yEnd - yStart)
            {
                if (xEnd - xStart > yEnd - yStart)
                {
                    if (yEnd - yStart == 0) return null;
                    width = (int)Math.Round(size * ((xEnd - xStart) / (yEnd - yStart)));
                }
                else
                {
                    if (xEnd - xStart == 0) return null;
                    height = (int)Math.Round(size * ((yEnd - yStart) / (xEnd - xStart)));
                }
            }

            // Stride - amount of bytes per row of image
            int rstride = ((width * 32 + 7) / 8);
            // byte array to hold bitmap for writing to
            byte[] rawimage = new byte[rstride * height];

            // One pixelSize serves both axes, so chart pixels stay square. In the example above it
            // is 0.8 / 400 = 0.002, and 450 rows times 0.002 cover the 0.9 y range.
            double xRange = (double)(xEnd - xStart);
            double yRange = (double)(yEnd - yStart);
            double pixelSize = (double)((decimal)xRange / width);
            int pixelOffset = (int)(xStart / (decimal)pixelSize);

            List<xyPoint> leftCieList = new List<xyPoint>();
            List<xyPoint> rightCieList = new List<xyPoint>();
            List<xyPoint> leftGamutList = new List<xyPoint>();
            List<xyPoint> rightGamutList = new List<xyPoint>();

            // Pixels outside the target area keep 60% of their RGB (1 - 0.4).
            decimal dimOutsideMeasured = new decimal(0.4);

            DataTable arcTable;

            if (currentCIEInfo.CurrentCIEtype == CIEtypes_3D.xy)
            {
                arcTable = Cie_xy_ArcTable;
            }
            else if (currentCIEInfo.CurrentCIEtype == CIEtypes_3D.uv)
            {
                arcTable = Cie_uv_ArcTable;
            }
            else if (currentCIEInfo.CurrentCIEtype == CIEtypes_3D.abRSS)
            {
                arcTable = null;
            }
            else
            {
                // The check and the rebuild run under the same lock, so the name and table read
                // here always match. PopulateAbTable takes this lock again on the same thread,
                // which Monitor locks allow.
                lock (arcTableLock)
                {
                    // A volume whose name equals the cached one reuses the existing table. That
                    // includes a null name before any table was built, when Cie_ab_ArcTable is
                    // still null and both chains come out empty.
                    if (gamutVolume.GamutName != _lastGamutVolumeAbArcTable)
                    {
                        GamutBounds.PopulateAbTable(gamutVolume);
                    }
                    arcTable = Cie_ab_ArcTable;
                }
            }
            // Every type except abRSS is drawn by scanning row spans of the split outline; abRSS
            // is drawn per pixel from the volume's tessellation.
            if (currentCIEInfo.CurrentCIEtype != CIEtypes_3D.abRSS)
            {
                SplitPolygonLeftRight(arcTable, currentCIEInfo.XAxis, currentCIEInfo.YAxis, ref leftCieList, ref rightCieList);


                if (currentCIEInfo.CurrentCIEtype != CIEtypes_3D.ab)
                {
                    // The target polygon is split the same way as the outline, so each row yields
                    // one span for each side of the target area as well.
                    SplitPolygonLeftRight(targetsTable, "target_" + currentCIEInfo.XAxis, "target_" + currentCIEInfo.YAxis, ref leftGamutList, ref rightGamutList);
                    // Reads Rows directly, so the xy and u'v' paths need a non-null targetsTable.
                    // With no targets the dim factor becomes 1, and DimPixel then sets the RGB of
                    // undimmed-area pixels to 0 while keeping their alpha.
                    if (targetsTable.Rows.Count == 0)
                    {
                        dimOutsideMeasured = 1;
                    }
                }
                await BackgroundDrawWork(width, height, xStart, yStart, currentCIEInfo, rawimage, rstride, pixelSize, pixelOffset, leftCieList, rightCieList, leftGamutList, rightGamutList, dimOutsideMeasured, showTargetColorspaceArea, gamutVolume);
            }
            else
            {
                await BackgroundGamutRingsWork(width, height, xStart, yStart, rawimage, rstride, pixelSize, gamutVolume, innerGamut);
            }

            // Create the bitmap
            PixelFormat pixelFormat = PixelFormat.Format32bppArgb;
            // Format32bppArgb stores each pixel as B,G,R,A in memory, matching WriteRawBytes. Its
            // stride is width * 4, equal to rstride, so the buffer can be copied in one block.
            Bitmap generatedImage = new Bitmap(width, height, pixelFormat);

            var bitmapData = generatedImage.LockBits(
                                new System.Drawing.Rectangle(0, 0, width, height),
                                ImageLockMode.WriteOnly,
                                pixelFormat);

            // Copy the bytes to the bitmap object
            System.Runtime.InteropServices.Marshal.Copy(rawimage, 0, bitmapData.Scan0, rawimage.Length);
            // Pixels the loops never wrote remain all-zero bytes, so they come out fully
            // transparent.
            generatedImage.UnlockBits(bitmapData);

            return generatedImage;
        }

        /// <summary>
        /// Fills the xy, u'v' or ab image row by row. For each row, UpdateFlatRange finds the pixel
        /// columns where the left and right outline chains and the left and right target chains
        /// cross that row. Only columns between the outline's left-span start and right-span end
        /// are written. The method has no await, so it runs synchronously on the thread that calls
        /// it.
        /// </summary>
        private async static Task BackgroundDrawWork(int width, int height, decimal xStart, decimal yStart, CIEInfo currentCIEInfo, byte[] rawimage, int rstride, double pixelSize, int pixelOffset, List<xyPoint> leftCieList, List<xyPoint> rightCieList, List<xyPoint> leftGamutList, List<xyPoint> rightGamutList, decimal dimOutsideMeasured, bool showTargetColorspaceArea, GamutVolume gamutVolume)
        {
            double xValue;
            double yValue;
            int x, y;
            Color thisColor = Color.FromArgb(0, 0, 0, 0);

            RGB newRGBColor = null;

            Color lColor;
            Color fColor;

            int? leftFlatStartCieGamut = null;
            int? leftFlatEndCieGamut = null;
            int? rightFlatStartCieGamut = null;
            int? rightFlatEndCieGamut = null;

            List<xyPoint> leftCieGamutLinePoints = new List<xyPoint>();
            List<xyPoint> rightCieGamutLinePoints = new List<xyPoint>();

            int leftLastCieTargetIndex = 0;
            int rightLastCieTargetIndex = 0;

            int? leftFlatStartGamut = null;
            int? leftFlatEndGamut = null;
            int? rightFlatStartGamut = null;
            int? rightFlatEndGamut = null;

            List<xyPoint> leftLastGamutTargetPoints = new List<xyPoint>();
            List<xyPoint> rightLastGamutTargetPoints = new List<xyPoint>();

            int leftLastGamutTargetIndex = 0;
            int rightLastGamutTargetIndex = 0;

            // Row 0 is the bottom of the chart (yStart), and chart y grows with the row index;
            // WriteRawBytes flips rows so that the bitmap's top row is the chart's highest y.
            for (y = 0; y < height; y++)
            {
                yValue = (y * pixelSize) + (double)yStart;
                // The four calls carry their last-index state from row to row through the ref
                // arguments; each call also replaces the line-point list that GetSuperSampledColor
                // reads for this row.
                UpdateFlatRange(leftCieList, y, (double)yStart, (double)xStart, ref leftFlatStartCieGamut, ref leftFlatEndCieGamut, pixelSize, ref leftCieGamutLinePoints, ref leftLastCieTargetIndex);
                UpdateFlatRange(rightCieList, y, (double)yStart, (double)xStart, ref rightFlatStartCieGamut, ref rightFlatEndCieGamut, pixelSize, ref rightCieGamutLinePoints, ref rightLastCieTargetIndex);
                UpdateFlatRange(leftGamutList, y, (double)yStart, (double)xStart, ref leftFlatStartGamut, ref leftFlatEndGamut, pixelSize, ref leftLastGamutTargetPoints, ref leftLastGamutTargetIndex);
                UpdateFlatRange(rightGamutList, y, (double)yStart, (double)xStart, ref rightFlatStartGamut, ref rightFlatEndGamut, pixelSize, ref rightLastGamutTargetPoints, ref rightLastGamutTargetIndex);

                // Rows where either outline chain has no crossing lie above or below the outline
                // and are left transparent.
                if (leftFlatStartCieGamut != null && leftFlatEndCieGamut != null && rightFlatStartCieGamut != null && rightFlatEndCieGamut != null)
                {
                    int leftCieGamutStart = leftFlatStartCieGamut.Value;
                    int leftCieGamutEnd = leftFlatEndCieGamut.Value;
                    int rightCieGamutStart = rightFlatStartCieGamut.Value;
                    int rightCieGamutEnd = rightFlatEndCieGamut.Value;
                    // Clamps to the image: a negative left start becomes 0, and a right end past
                    // width becomes width, which the exclusive loop bound excludes.
                    int startingXValue = leftCieGamutStart > 0 ? leftCieGamutStart : 0;
                    int endingXValue = rightCieGamutEnd > width ? width : rightCieGamutEnd;

                    // xValue is the chart coordinate of the pixel's left edge, matching the left
                    // and bottom edges GetSuperSampledColor assumes.
                    for (x = startingXValue; x < endingXValue; x++)
                    {
                        bool fillLeftCieTargetBackground = false;
                        bool useAliasingForLeftCieGamut = false;
                        bool useAliasingForLeftGamut = false;
                        bool useAliasingForRightGamut = false;
                        bool fillRightCieTargetBackground = false;

                        xValue = (x * pixelSize) + (double)xStart;

                        // left side
                        if (leftCieGamutStart <= x && x <= leftCieGamutEnd)
                        {
                            fillLeftCieTargetBackground = true;
                        }
                        // True for columns from the target polygon's left-span start through its
                        // right-span end, that is, inside the target area on this row; columns
                        // outside it are dimmed at the end. Comparing with a null int? gives
                        // false, so with no targets no column qualifies.
                        if (leftFlatStartGamut <= x && x <= rightFlatEndGamut)
                        {
                            useAliasingForLeftCieGamut = true;
                        }
                        if (leftFlatStartGamut <= x && x <= leftFlatEndGamut)
                        {
                            useAliasingForLeftGamut = true;
                        }
                        if (rightFlatStartGamut <= x && x <= rightFlatEndGamut)
                        {
                            useAliasingForRightGamut = true;
                        }
                        if (rightCieGamutStart <= x && x <= rightCieGamutEnd)
                        {
                            fillRightCieTargetBackground = true;
                        }

                        // The ab view colours every pixel in the span opaquely from L*a*b* at the
                        // volume's surface lightness, with no edge blending or dimming.
                        if (currentCIEInfo.CurrentCIEtype == CIEtypes_3D.ab)
                        {
                            var rgb = Formulas.LabtoRGB(gamutVolume.GetSurfaceLvalue(xValue, yValue), xValue, yValue, gamutVolume.GetCalGamut());

                            newRGBColor = new RGB(rgb.LinearRed, rgb.LinearGreen, rgb.LinearBlue, false);
                            thisColor = Color.FromArgb(255, (int)newRGBColor.sR, (int)newRGBColor.sG, (int)newRGBColor.sB);
                            WriteRawBytes(rawimage, rstride, x, height - y - 1, thisColor);
                        }
                        else
                        {
                            // The RGB for this chart position is computed once and reused as the
                            // opaque and transparent ends of each blend below.
                            newRGBColor = rgbM.XYtoRGB(xValue, yValue, currentCIEInfo.CurrentCIEtype);

                            thisColor = Color.FromArgb(255, (int)newRGBColor.sR, (int)newRGBColor.sG, (int)newRGBColor.sB);

                            // On the outline's edge columns the pixel blends from transparent
                            // (outside) to opaque (inside) by the share of the pixel inside the
                            // outline, which anti-aliases the locus edge.
                            if (fillLeftCieTargetBackground)
                            {
                                lColor = Color.FromArgb(0, (int)newRGBColor.sR, (int)newRGBColor.sG, (int)newRGBColor.sB);
                                fColor = Color.FromArgb(255, (int)newRGBColor.sR, (int)newRGBColor.sG, (int)newRGBColor.sB);
                                thisColor = GetSuperSampledColor(currentCIEInfo, xValue, yValue, pixelSize, lColor, fColor, leftCieGamutLinePoints, true);
                            }
                            if (fillRightCieTargetBackground)
                            {
                                lColor = Color.FromArgb(0, (int)newRGBColor.sR, (int)newRGBColor.sG, (int)newRGBColor.sB);
                                fColor = Color.FromArgb(255, (int)newRGBColor.sR, (int)newRGBColor.sG, (int)newRGBColor.sB);
                                thisColor = GetSuperSampledColor(currentCIEInfo, xValue, yValue, pixelSize, lColor, fColor, rightCieGamutLinePoints, false);

                            }
                            // On the target polygon's edge columns the pixel blends between its
                            // dimmed and undimmed colour by coverage. This runs after the outline
                            // blend, so its input keeps any alpha already set there.
                            if (useAliasingForLeftGamut && showTargetColorspaceArea)
                            {
                                fColor = thisColor;
                                lColor = DimPixel(fColor, dimOutsideMeasured);
                                thisColor = GetSuperSampledColor(currentCIEInfo, xValue, yValue, pixelSize, lColor, fColor, leftLastGamutTargetPoints, true);
                            }
                            if (useAliasingForRightGamut && showTargetColorspaceArea)
                            {
                                fColor = thisColor;
                                lColor = DimPixel(fColor, dimOutsideMeasured);
                                thisColor = GetSuperSampledColor(currentCIEInfo, xValue, yValue, pixelSize, lColor, fColor, rightLastGamutTargetPoints, false);

                            }
                            // Columns between the target's left-span start and right-span end were
                            // blended or left as they are; all others are dimmed.
                            if (!useAliasingForLeftCieGamut && showTargetColorspaceArea)
                            {
                                thisColor = DimPixel(thisColor, dimOutsideMeasured);
                            }

                            WriteRawBytes(rawimage, rstride, x, height - y - 1, thisColor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the ring view per pixel: each chart point is converted to polar form and looked up
        /// in the volume's tessellation, and pixels whose lookup finds no face stay transparent. An
        /// empty tessellation leaves the whole image transparent.
        /// </summary>
        private async static Task BackgroundGamutRingsWork(int width, int height, decimal xStart, decimal yStart, byte[] rawimage, int rstride, double pixelSize, GamutVolume gamutVolume, GamutVolume innerGamut = null)
        {
            double yValue;
            int x, y;
            Color thisColor = Color.FromArgb(0, 0, 0, 0);

            RGB newRGBColor = null;

            if (gamutVolume.Tesselation.IsEmpty) return;

            for (y = 0; y < height; y++)
            {
                yValue = (y * pixelSize) + (double)yStart;
                for (x = 0; x < width; x++)
                {
                    double thisLValue, thisAValue, thisBValue, thisTValue, TminorValue;
                    int faceId;
                    double radius, theta;
                    // Chart x and y act as a and b here, and the tessellation is queried by the
                    // point's radius and angle.
                    Formulas.CartesianToPolar(x * pixelSize + (double)xStart, yValue, out radius, out theta);
                    // With an inner volume the view becomes a comparison, and pixels of the outer
                    // volume that fall outside the inner one are painted gray instead.
                    bool isKillOverMode = innerGamut != null;
                    gamutVolume.Tesselation.GetGamutRingLvalueWithInterpolation(radius, theta, out thisLValue, out thisAValue, out thisBValue, out faceId, out TminorValue, isKillOverMode);
                    // A negative faceId means the ray at this angle met no surface at this radius,
                    // so the pixel is skipped.
                    if (faceId >= 0)
                    {
                        if (isKillOverMode)
                        {
                            bool inInner = false;
                            if(!innerGamut.Tesselation.IsEmpty)
                            {
                                inInner = innerGamut.Tesselation.IsInterior(radius, theta, faceId, TminorValue);
                            }
                            if (!inInner)
                            {
                                thisColor = Color.Gray;
                                WriteRawBytes(rawimage, rstride, x, height - y - 1, thisColor);
                                continue;
                            }
                        }
                        // Rescales L from 0..100 into 40..105: the factor is (105 - 40) / 100 =
                        // 0.65, so L = 50 renders at 40 + 32.5 = 72.5.
                        double normalizationConstant = (normEnd - normStart) / 100f;
                        var rgb = Formulas.LabtoRGB(normStart + (thisLValue * normalizationConstant), thisAValue, thisBValue, gamutVolume.GetCalGamut());

                        newRGBColor = new RGB(rgb.LinearRed, rgb.LinearGreen, rgb.LinearBlue, false);
                        // The three-argument FromArgb sets alpha to 255, so ring pixels are
                        // opaque.
                        thisColor = Color.FromArgb((int)newRGBColor.sR, (int)newRGBColor.sG, (int)newRGBColor.sB);
                        WriteRawBytes(rawimage, rstride, x, height - y - 1, thisColor);

                    }
                }
            }

        }

        /// <summary>
        /// Writes one pixel in B,G,R,A order at byte offset stride * y + 4 * x. The caller passes
        /// the already flipped row, and the stride must be at least 4 * width.
        /// </summary>
        private static void WriteRawBytes(byte[] currentData, int stride, int x, int y, Color currentColor)
        {
            currentData[stride * y + 4 * x + 0] = currentColor.B;
            currentData[stride * y + 4 * x + 1] = currentColor.G;
            currentData[stride * y + 4 * x + 2] = currentColor.R;
            currentData[stride * y + 4 * x + 3] = currentColor.A;
        }

        /// <summary>
        /// Finds the pixel columns where one chain of the outline crosses pixel row pixelY, and
        /// collects the points that GetSuperSampledColor will use to model the edge there. The
        /// chain must run from its lowest point upward, as SplitPolygonLeftRight builds it. Both
        /// range ends are left null when there is no crossing.
        /// </summary>
        private static void UpdateFlatRange(List<xyPoint> gamutBound, int pixelY, double chartYOffset, double xStart, ref int? flatRangeStart, ref int? flatRangeEnd, double chartPixelSize, ref List<xyPoint> linePoints, ref int lastIndex)
        {
            // reset range
            flatRangeStart = null;
            // The outputs are reset first, so any early return below reports no crossing for this
            // row.
            flatRangeEnd = null;

            // reset line points
            linePoints = new List<xyPoint>();
            xyPoint startLinePoint1 = new xyPoint();
            xyPoint startLinePoint2 = new xyPoint();
            xyPoint endLinePoint1 = new xyPoint();
            xyPoint endLinePoint2 = new xyPoint();
            xyPoint tempLinePoint;

            // The row spans chart y from bottomYChartEdge up to topYChartEdge, one pixelSize high.
            double bottomYChartEdge = (pixelY * chartPixelSize) + chartYOffset;
            double topYChartEdge = ((pixelY + 1) * chartPixelSize) + chartYOffset;

            if (gamutBound.Count == 0)
            {
                return;
            }

            // catch quick differences on top and bottom
            // on top
            if (gamutBound[lastIndex].Y > bottomYChartEdge && lastIndex == 0)
            {
                // The chain begins above this row, so the row lies below the outline.
                return;
            }
            // on bottom
            if (lastIndex == gamutBound.Count - 1)
            {
                // A search index already at the last point cannot form a segment.
                return;
            }

            // Steps back to the last point at or below the row's bottom edge, so the forward
            // search starts on a segment that can cross it.
            while (lastIndex > 0 && gamutBound[lastIndex].Y > bottomYChartEdge)
            {
                lastIndex--;
            }
            while (gamutBound[lastIndex].Y > bottomYChartEdge)
            {
                if (lastIndex == 0)
                {
                    // no new flat range
                    if (flatRangeStart == null)
                    {
                        flatRangeStart = flatRangeEnd;
                    }
                    return;
                }
                lastIndex--;
            }

            // Walks segments upward: the segment crossing the bottom edge provides
            // startLinePoint1/2, any points in between are collected, and the segment crossing the
            // top edge provides endLinePoint1/2 and ends the walk.
            for (int searchIndex = lastIndex; searchIndex <= gamutBound.Count - 2; searchIndex++)
            {
                xyPoint currentPoint = gamutBound[searchIndex];
                xyPoint nextPoint = gamutBound[searchIndex + 1];

                tempLinePoint = currentPoint;
                // Strict comparisons mean a point lying exactly on an edge does not count as
                // crossing it.
                if (currentPoint.Y < bottomYChartEdge && nextPoint.Y > bottomYChartEdge)
                {
                    // we are moving up
                    startLinePoint1 = tempLinePoint;
                    startLinePoint2 = new xyPoint();
                    startLinePoint2.X = nextPoint.X;
                    startLinePoint2.Y = nextPoint.Y;
                    linePoints.Add(startLinePoint1);
                    linePoints.Add(startLinePoint2);
                }
                // Once the start segment is recorded, later vertices are added unless they repeat
                // one of the last two points, so the list follows the chain through the row.
                if (linePoints.Count > 1 && tempLinePoint != linePoints[linePoints.Count - 2]
                    && tempLinePoint != linePoints[linePoints.Count - 1])
                {
                    linePoints.Add(tempLinePoint);
                }
                if (currentPoint.Y < topYChartEdge && nextPoint.Y > topYChartEdge)
                {
                    // we are moving up
                    endLinePoint1 = tempLinePoint;
                    endLinePoint2 = new xyPoint();
                    endLinePoint2.X = nextPoint.X;
                    endLinePoint2.Y = nextPoint.Y;
                    if (linePoints.Count > 1)
                    {
                        if (linePoints[linePoints.Count - 1] != endLinePoint2)
                        {
                            linePoints.Add(endLinePoint2);
                        }
                        break;
                    }
                    else
                    {
                        linePoints.Add(endLinePoint2);
                        break;
                    }
                }
                // A vertex already above the row means no later segment can cross its top edge.
                if (currentPoint.Y > topYChartEdge)
                {
                    break;
                }
            }

            // An all-zero point marks an end that was not found, so a range is computed only when
            // both the bottom and the top crossings exist.
            if ((endLinePoint1.X != 0 || endLinePoint1.Y != 0) || (endLinePoint2.X != 0 || endLinePoint2.Y != 0))
            {
                // found end
                if ((startLinePoint1.X != 0 || startLinePoint1.Y != 0) || (startLinePoint2.Y != 0 || startLinePoint2.X != 0))
                {
                    // found start as well
                    double startEndx = GetXonLine(bottomYChartEdge, startLinePoint1, startLinePoint2);
                    double endEndx = GetXonLine(topYChartEdge, endLinePoint1, endLinePoint2);
                    // Converts each crossing's chart x to a column index: with xStart 0 and
                    // pixelSize 0.002, x = 0.3051 gives floor(152.55) = 152.
                    flatRangeStart = (int)Math.Floor((startEndx - xStart) / chartPixelSize);
                    flatRangeEnd = (int)Math.Floor((endEndx - xStart) / chartPixelSize);
                    // A chain leaning left crosses the top edge left of the bottom one, so the two
                    // ends are swapped to keep start ≤ end.
                    if (flatRangeStart > flatRangeEnd && flatRangeStart != null && flatRangeEnd != null)
                    {
                        // switch
                        int? tempRange = flatRangeStart;
                        flatRangeStart = flatRangeEnd;
                        flatRangeEnd = tempRange;
                    }
                }
            }

            // edge condition
            if (flatRangeStart == null)
            {
                flatRangeStart = flatRangeEnd;
            }
        }

        /// <summary>
        /// Returns the blend of topColor and baseColor weighted by the share of this pixel's square
        /// on the inside of the edge. The edge is modelled as a straight line from the first to the
        /// last of pointList. isLeftSide says that the inside lies to the right of the line;
        /// otherwise it lies to the left.
        /// </summary>
        private static Color GetSuperSampledColor(CIEInfo currentCIE, double chartX, double chartY, double pixelSize, Color baseColor, Color topColor, List<xyPoint> pointList, bool isLeftSide)
        {
            // UpdateFlatRange adds two points whenever it sets a range start, so callers that only
            // blend inside a range always pass at least two.
            if (pointList.Count < 2)
            {
                throw new ArgumentException("pointList must have at least 2 points, currentCount: " + pointList.Count.ToString());
            }

            double leftEdge = chartX;
            double rightEdge = chartX + pixelSize;
            double bottomEdge = chartY;
            double topEdge = chartY + pixelSize;

            xyPoint leftIntersect = new xyPoint();
            xyPoint rightIntersect = new xyPoint();

            // get left-right values of line
            xyPoint point1;
            xyPoint point2;

            bool hitLeft = false;
            bool hitRight = false;
            bool hitTop = false;
            bool hitBottom = false;

            // Orders the endpoints by x, since the intersection helpers treat point1 as the left
            // end of the line.
            if (pointList[0].X < pointList[pointList.Count - 1].X)
            {
                point1 = pointList[0];
                point2 = pointList[pointList.Count - 1];
            }
            else
            {
                point2 = pointList[0];
                point1 = pointList[pointList.Count - 1];
            }

            // determine intersection points between gamut
            GetLeftIntersectionPoint(leftEdge, bottomEdge, topEdge, ref leftIntersect, ref point1, ref point2, ref hitLeft, ref hitTop, ref hitBottom);
            // The two helpers share hitTop and hitBottom; a line that cuts the top edge at both
            // sides still sets only one flag, and GetHitShape then reports no shape.
            GetRightIntersectionPoint(rightEdge, bottomEdge, topEdge, ref rightIntersect, ref point1, ref point2, ref hitRight, ref hitTop, ref hitBottom);

            // Exactly two hit edges identify which corner triangle or trapezoid the line cuts off
            // the pixel.
            AliasShape currentShape = GetHitShape(hitLeft, hitTop, hitRight, hitBottom);
            double excludedArea;
            double pixelArea = pixelSize * pixelSize;
            double includedArea = 0;

            switch (currentShape)
            {
                // The line cuts the left and top edges, cutting off the top-left corner: a
                // triangle with legs (top - left crossing y) and (top crossing x - left). With a
                // pixel of 1, legs of 0.5 and 0.5 give 0.125, so a left edge covers 0.875.
                case AliasShape.TopLeftTriangle:
                    excludedArea = CalculateTriangleArea((topEdge - leftIntersect.Y), (rightIntersect.X - leftEdge));
                    if (isLeftSide)
                    {
                        includedArea = pixelArea - excludedArea;
                    }
                    else
                    {
                        includedArea = excludedArea;
                    }
                    break;
                // The line crosses both side edges; the two parts are trapezoids whose parallel
                // sides are the heights at the left and right edges, and the pixel width is their
                // distance apart.
                case AliasShape.TopBottomTrapazoid:
                    // On a rising line, the inside of a left edge (to its right) is the part below
                    // the line; on a falling line it is the part above.
                    if (rightIntersect.Y > leftIntersect.Y)
                    {
                        if (isLeftSide)
                        {
                            includedArea = CalculateTrapazoidArea((leftIntersect.Y - bottomEdge), (rightIntersect.Y - bottomEdge), pixelSize);
                        }
                        else
                        {
                            includedArea = CalculateTrapazoidArea((topEdge - leftIntersect.Y), (topEdge - rightIntersect.Y), pixelSize);
                        }
                    }
                    else
                    {
                        if (isLeftSide)
                        {
                            includedArea = CalculateTrapazoidArea((topEdge - leftIntersect.Y), (topEdge - rightIntersect.Y), pixelSize);
                        }
                        else
                        {
                            includedArea = CalculateTrapazoidArea((leftIntersect.Y - bottomEdge), (rightIntersect.Y - bottomEdge), pixelSize);
                        }
                    }
                    break;
                case AliasShape.BottomLeftTriangle:
                    excludedArea = CalculateTriangleArea(leftIntersect.Y - bottomEdge, rightIntersect.X - leftEdge);
                    if (isLeftSide)
                    {
                        includedArea = pixelArea - excludedArea;
                    }
                    else
                    {
                        includedArea = excludedArea;
                    }
                    break;
                case AliasShape.TopRightTriangle:
                    excludedArea = CalculateTriangleArea((topEdge - rightIntersect.Y), (rightEdge - leftIntersect.X));
                    if (isLeftSide)
                    {
                        includedArea = excludedArea;
                    }
                    else
                    {
                        includedArea = pixelArea - excludedArea;
                    }
                    break;
                // The line crosses the top and bottom edges; the parallel sides are the horizontal
                // distances from the pixel's left or right edge to the line, and the pixel height
                // is their distance apart.
                case AliasShape.LeftRightTrapazoid:
                    if (isLeftSide)
                    {
                        includedArea = CalculateTrapazoidArea((rightEdge - leftIntersect.X), (rightEdge - rightIntersect.X), pixelSize);
                    }
                    else
                    {
                        includedArea = CalculateTrapazoidArea((leftIntersect.X - leftEdge), (rightIntersect.X - leftEdge), pixelSize);
                    }
                    break;
                case AliasShape.BottomRightTriangle:
                    excludedArea = CalculateTriangleArea((rightIntersect.Y - bottomEdge), (rightEdge - leftIntersect.X));
                    if (isLeftSide)
                    {
                        includedArea = excludedArea;
                    }
                    else
                    {
                        includedArea = pixelArea - excludedArea;
                    }
                    break;
                // The line misses the pixel. The pixel counts as fully inside only when the whole
                // line lies to the outer side of the pixel; otherwise its coverage is 0.
                case AliasShape.NoShape:
                    if (isLeftSide)
                    {
                        if (point2.X < leftEdge)
                        {
                            includedArea = pixelArea;
                        }
                    }
                    else
                    {
                        if (point1.X > rightEdge)
                        {
                            includedArea = pixelArea;
                        }
                    }
                    break;
                default:
                    break;
            }

            // Linear blend of all four channels. With a ratio of 0.875, a base alpha of 0 and a
            // top alpha of 255, alpha becomes round(223.125) = 223.
            double ratio = includedArea / pixelArea;
            int newA = (int)(Math.Round((ratio * topColor.A) + ((1 - ratio) * baseColor.A)));
            int newR = (int)(Math.Round((ratio * topColor.R) + ((1 - ratio) * baseColor.R)));
            int newG = (int)(Math.Round((ratio * topColor.G) + ((1 - ratio) * baseColor.G)));
            int newB = (int)(Math.Round((ratio * topColor.B) + ((1 - ratio) * baseColor.B)));
            return (Color.FromArgb((byte)newA, (byte)newR, (byte)newG, (byte)newB));
        }

        /// <summary>
        /// Returns NoShape unless exactly two edges were hit; with exactly two, only one of the
        /// pair tests below can match.
        /// </summary>
        private static AliasShape GetHitShape(bool hitLeft, bool hitTop, bool hitRight, bool hitBottom)
        {
            int hitCount = 0;
            if (hitLeft) hitCount++;
            if (hitTop) hitCount++;
            if (hitRight) hitCount++;
            if (hitBottom) hitCount++;

            if (hitCount != 2)
            {
                return AliasShape.NoShape;
            }

            // top left triangle
            if (hitLeft && hitTop)
            {
                return AliasShape.TopLeftTriangle;
            }
            // top right triangle
            if (hitTop && hitRight)
            {
                return AliasShape.TopRightTriangle;
            }
            // bottom right triangle
            if (hitRight && hitBottom)
            {
                return AliasShape.BottomRightTriangle;
            }
            // bottom left triangle
            if (hitBottom && hitLeft)
            {
                return AliasShape.BottomLeftTriangle;
            }
            // top and down
            if (hitLeft && hitRight)
            {
                return AliasShape.TopBottomTrapazoid;
            }
            // left and right
            if (hitTop && hitBottom)
            {
                return AliasShape.LeftRightTrapazoid;
            }
            return AliasShape.NoShape;
        }

        /// <summary>
        /// Finds where the line leaves the pixel's right side. The line's y at rightEdge chooses
        /// among the bottom edge, the right edge and the top edge; a y exactly on the top or bottom
        /// edge sets nothing.
        /// </summary>
        private static void GetRightIntersectionPoint(double rightEdge, double bottomEdge, double topEdge, ref xyPoint rightIntersect, ref xyPoint leftPoint, ref xyPoint rightPoint, ref bool hitRight, ref bool hitTop, ref bool hitBottom)
        {
            // Below the pixel, the crossing is taken on the bottom edge at the x where the line
            // reaches bottomEdge.
            double currentY = GetYonLine(rightEdge, leftPoint, rightPoint);
            if (currentY < bottomEdge)
            {
                // hit bottom
                rightIntersect.X = Convert.ToSingle(GetXonLine(bottomEdge, leftPoint, rightPoint));
                rightIntersect.Y = Convert.ToSingle(bottomEdge);
                hitBottom = true;
            }
            if (topEdge > currentY && currentY > bottomEdge)
            {
                // between falls
                rightIntersect.X = Convert.ToSingle(rightEdge);
                rightIntersect.Y = Convert.ToSingle(currentY);
                hitRight = true;
            }
            if (topEdge < currentY)
            {
                // hit top
                rightIntersect.X = Convert.ToSingle(GetXonLine(topEdge, leftPoint, rightPoint));
                rightIntersect.Y = Convert.ToSingle(topEdge);
                hitTop = true;
            }
        }

        /// <summary>
        /// Same classification as GetRightIntersectionPoint, made at the pixel's left edge.
        /// </summary>
        private static void GetLeftIntersectionPoint(double leftEdge, double bottomEdge, double topEdge, ref xyPoint leftIntersect, ref xyPoint leftPoint, ref xyPoint rightPoint, ref bool hitLeft, ref bool hitTop, ref bool hitBottom)
        {
            // Above the pixel, the crossing is taken on the top edge at the x where the line
            // reaches topEdge.
            double currentY = GetYonLine(leftEdge, leftPoint, rightPoint);
            if (currentY < bottomEdge)
            {
                // hit bottom
                leftIntersect.X = Convert.ToSingle(GetXonLine(bottomEdge, leftPoint, rightPoint));
                leftIntersect.Y = Convert.ToSingle(bottomEdge);
                hitBottom = true;
            }
            if (topEdge > currentY && currentY > bottomEdge)
            {
                // between falls
                leftIntersect.X = Convert.ToSingle(leftEdge);
                leftIntersect.Y = Convert.ToSingle(currentY);
                hitLeft = true;
            }
            if (topEdge < currentY)
            {
                // hit top
                leftIntersect.X = Convert.ToSingle(GetXonLine(topEdge, leftPoint, rightPoint));
                leftIntersect.Y = Convert.ToSingle(topEdge);
                hitTop = true;
            }
        }

        /// <summary>
        /// (a + b) / 2 × height; for sides 0.3 and 0.7 at height 1 the area is 0.5.
        /// </summary>
        private static double CalculateTrapazoidArea(double parallelA, double parallelB, double height)
        {
            return (.5 * height) * (parallelA + parallelB);
        }

        /// <summary>
        /// Half base times height, for the right triangle cut off a pixel corner.
        /// </summary>
        private static double CalculateTriangleArea(double b, double h)
        {
            return .5 * b * h;
        }

        /// <summary>
        /// Inverse interpolation along the segment. A horizontal segment returns 0.
        /// </summary>
        private static double GetXonLine(double y, xyPoint lineStartPoint, xyPoint lineEndPoint)
        {
            double deltaX = lineEndPoint.X - lineStartPoint.X;
            double deltaY = lineEndPoint.Y - lineStartPoint.Y;
            if (deltaY == 0)
            {
                return 0;
            }
            return ((y - lineStartPoint.Y) / deltaY) * deltaX + lineStartPoint.X;
        }

        /// <summary>
        /// Linear interpolation of y at x along the segment; a vertical segment returns 0.
        /// </summary>
        private static double GetYonLine(double x, xyPoint lineStartPoint, xyPoint lineEndPoint)
        {
            double deltaX = lineEndPoint.X - lineStartPoint.X;
            double deltaY = lineEndPoint.Y - lineStartPoint.Y;
            if (deltaX == 0)
            {
                return 0;
            }
            return ((x - lineStartPoint.X) / deltaX) * deltaY + lineStartPoint.Y;
        }

        /// <summary>
        /// Scales R, G and B by (1 - percentToDim) and floors the result, keeping alpha: 200 at 0.4
        /// becomes floor(120.0) = 120.
        /// </summary>
        private static Color DimPixel(Color startingColor, decimal percentToDim)
        {
            byte newR = (byte)Math.Floor(startingColor.R * (1 - percentToDim));
            byte newG = (byte)Math.Floor(startingColor.G * (1 - percentToDim));
            byte newB = (byte)Math.Floor(startingColor.B * (1 - percentToDim));

            return Color.FromArgb(startingColor.A, newR, newG, newB);
        }

        /// <summary>
        /// splits xyArc into left and right side based on lowest point
        /// </summary>
        private static void SplitPolygonLeftRight(DataTable sourceTable, string xAxisName, string yAxisName, ref List<xyPoint> leftList, ref List<xyPoint> rightList)
        {
            // Empty or null input gives two empty chains, which UpdateFlatRange treats as no
            // crossing on any row.
            if (sourceTable == null || sourceTable.Rows.Count == 0)
            {
                leftList = new List<xyPoint>();
                rightList = new List<xyPoint>();
                return;
            }

            // Finds the lowest and highest rows by y; ties keep the earliest index.
            double min = (double)sourceTable.Rows[0][yAxisName];
            int minIndex = 0;

            double max = (double)sourceTable.Rows[0][yAxisName];
            int maxIndex = 0;

            for (int index = 1; index <= sourceTable.Rows.Count - 1; index++)
            {
                if ((double)sourceTable.Rows[index][yAxisName] < min)
                {
                    min = (double)sourceTable.Rows[index][yAxisName];
                    minIndex = index;
                }
                if ((double)sourceTable.Rows[index][yAxisName] > max)
                {
                    max = (double)sourceTable.Rows[index][yAxisName];
                    maxIndex = index;
                }
            }

            leftList = new List<xyPoint>();
            rightList = new List<xyPoint>();
            bool topFirst;
            bool lowertoUpper;

            topFirst = false;
            // topFirst means the lowest row comes before the highest in table order, which decides
            // whether the walk between them has to wrap around the table's end.
            if (minIndex < maxIndex) topFirst = true;

            if (minIndex < sourceTable.Rows.Count - 1)
            {
                if ((double)sourceTable.Rows[minIndex][yAxisName] > (double)sourceTable.Rows[minIndex + 1][yAxisName]) lowertoUpper = true;
                else lowertoUpper = false;
            }
            else
            {
                if ((double)sourceTable.Rows[minIndex][yAxisName] < (double)sourceTable.Rows[minIndex - 1][yAxisName]) lowertoUpper = true;
                else lowertoUpper = false;
            }

            List<xyPoint> pointList1;
            List<xyPoint> pointList2;
            // The test holds for every value of the two flags, so pointList1 is always leftList
            // and pointList2 always rightList; which visual side each chain holds follows from the
            // row order of the table.
            if ((lowertoUpper && topFirst) || !(lowertoUpper && topFirst))
            {
                pointList1 = leftList;
                pointList2 = rightList;
            }
            else
            {
                pointList1 = rightList;
                pointList2 = leftList;
            }

            // Both chains start at the lowest row and end at the highest. For 5 rows with min 1
            // and max 3: list1 is 1,2,3 and list2 is 1,0,4,3, wrapping past the table's end.
            if (topFirst)
            {
                for (int index = minIndex; index <= maxIndex; index++)
                {
                    pointList1.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                }
                for (int index = minIndex; index >= 0; index += -1)
                {
                    pointList2.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                }
                for (int index = sourceTable.Rows.Count - 1; index >= maxIndex; index += -1)
                {
                    pointList2.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                }
            }
            else
            {
                // The lowest row comes after the highest, so list1 walks backward from min to max
                // and list2 walks forward from min, wraps to row 0, and continues up to max.
                for (int index = minIndex; index >= maxIndex; index += -1)
                {
                    pointList1.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                }
                for (int index = minIndex; index <= sourceTable.Rows.Count - 1; index++)
                {
                    pointList2.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                }
                for (int index = 0; index <= maxIndex; index++)
                {
                    pointList2.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                }
            }
        }

        /// <summary>
        /// Converts DataTable to list of points needed to create polygon
        /// </summary>
        private static void DataTableToPointList(DataTable sourceTable, string xAxisName, string yAxisName, ref List<xyPoint> List)
        {
            // Appends every row, then the first row again, to close the polygon; an empty table
            // leaves the list unchanged.
            if (sourceTable.Rows.Count > 0)
            {
                for (int index = 0; index < sourceTable.Rows.Count; index++)
                {
                    List.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                }
                List.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[0][xAxisName]), Convert.ToSingle(sourceTable.Rows[0][yAxisName])));
            }
        }

        private static void SplitPolygonTopBottom(DataTable sourceTable, string xAxisName, string yAxisName, ref List<xyPoint> topList, ref List<xyPoint> bottomList)
        {
            if (sourceTable.Rows.Count > 0)
            {
                double min = (double)sourceTable.Rows[0][xAxisName];
                int minIndex = 0;

                double max = (double)sourceTable.Rows[0][xAxisName];
                int maxIndex = 0;

                for (int index = 1; index <= sourceTable.Rows.Count - 1; index++)
                {
                    if ((double)sourceTable.Rows[index][xAxisName] < min)
                    {
                        min = (double)sourceTable.Rows[index][xAxisName];
                        minIndex = index;
                    }
                    if ((double)sourceTable.Rows[index][xAxisName] > max)
                    {
                        max = (double)sourceTable.Rows[index][xAxisName];
                        maxIndex = index;
                    }
                }

                topList = new List<xyPoint>();
                bottomList = new List<xyPoint>();
                bool topFirst;
                bool lowertoUpper;
                topFirst = false;

                // Determine whether the min comes before max in the pointlist.
                if (minIndex < maxIndex) topFirst = true;

                //Determine whether the list is ordered lower to upper or upper to lower.
                if (minIndex < sourceTable.Rows.Count - 1)
                {
                    if ((double)sourceTable.Rows[minIndex][1] < (double)sourceTable.Rows[minIndex + 1][1]) lowertoUpper = true;
                    else lowertoUpper = false;
                }
                else
                {
                    if ((double)sourceTable.Rows[minIndex][0] > (double)sourceTable.Rows[minIndex - 1][0]) lowertoUpper = true;
                    else lowertoUpper = false;
                }

                List<xyPoint> plist1;
                List<xyPoint> plist2;
                if ((lowertoUpper && topFirst) || !(lowertoUpper && topFirst))
                {
                    plist1 = topList;
                    plist2 = bottomList;
                }
                else
                {
                    plist1 = bottomList;
                    plist2 = topList;
                }

                if (topFirst)
                {
                    for (int index = minIndex; index <= maxIndex; index++)
                    {
                        plist1.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                    }
                    for (int index = minIndex; index >= 0; index += -1)
                    {
                        plist2.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                    }
                    for (int index = sourceTable.Rows.Count - 1; index >= maxIndex; index += -1)
                    {
                        plist2.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                    }
                }
                else
                {
                    for (int index = minIndex; index >= maxIndex; index += -1)
                    {
                        plist1.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                    }
                    for (int index = minIndex; index <= sourceTable.Rows.Count - 1; index++)
                    {
                        plist2.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                    }
                    for (int index = 0; index <= maxIndex; index++)
                    {
                        plist2.Add(new xyPoint(Convert.ToSingle(sourceTable.Rows[index][xAxisName]), Convert.ToSingle(sourceTable.Rows[index][yAxisName])));
                    }
                }
            }
            else
            {
                topList = new List<xyPoint>();
                bottomList = new List<xyPoint>();
            }
        }

        private static RGB XYZtoRGB(ColorSystem cs, double xc, double yc, double zc)
        {
            double xr, yr, zr, xg, yg, zg, xb, yb, zb;
            double rx, ry, rz, gx, gy, gz, bx, by, bz;
            double rw, gw, bw;

            xr = cs.xRed; yr = cs.yRed; zr = 1 - (xr + yr);
            xg = cs.xGreen; yg = cs.yGreen; zg = 1 - (xg + yg);
            xb = cs.xBlue; yb = cs.yBlue; zb = 1 - (xb + yb);

            double elim = xr * yg * zb - xg * yr * zb - xr * yb * zg + xb * yr * zg + xg * yb * zr - xb * yg * zr;

            rx = ((-xg * yc * zb + xc * yg * zb + xg * yb * zc - xb * yg * zc - xc * yb * zg + xb * yc * zg) / elim);
            ry = ((xr * yc * zb - xc * yr * zb - xr * yb * zc + xb * yr * zc + xc * yb * zr - xb * yc * zr) / elim);
            rz = ((xr * yg * zc - xg * yr * zc - xr * yc * zg + xc * yr * zg + xg * yc * zr - xc * yg * zr) / elim);

            return new RGB(rx, ry, rz, true);
        }

        /// <summary>
        /// This is a source for all the spectrum data
        /// </summary>
        private class SpectrumDataSource : ISpectrumDataSource
        {
            /// <summary>
            /// Only the illuminant and the wavelength list are held; ConvertToSpectrumReadData
            /// fills the list after construction.
            /// </summary>
            public Illuminant MeasurementIlluminant { get; private set; }
            public List<WaveLengthData> SpectrumData { get; private set; }
            /// <summary>
            /// The list starts empty so that points can be added straight after construction.
            /// </summary>
            public SpectrumDataSource(Illuminant measurementIlluminant)
            {
                this.SpectrumData = new List<WaveLengthData>();
                this.MeasurementIlluminant = measurementIlluminant;
            }
        }
    }
}
