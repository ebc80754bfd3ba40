/*
 * Builds a colour gamut surface as points keyed by "r,g,b" and derives a hue boundary in the a*b*
 * plane for plotting and lookup. The surface comes either from measured cube data or is computed
 * from gamut primaries and a gamma formula. In both cases the points are reduced to surface
 * points, given L*a*b* relative to D50, passed to CalcBoundary, and then wrapped in a Tesselation.
 * CalcBoundary fills HueBoundary, ColorCorners and a 360-entry PolarHueMap that GetSurfaceLvalue
 * reads. A static list, CalculatedGamutVolumes, collects computed volumes for the common
 * standards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalAppPlatform;
using System.ComponentModel;
using static Cal.CalIO.Utility;
using static Cal.CalIO.Formulas;
using static Cal.CalIO.Colorspace;
using System.Runtime.CompilerServices;

namespace Cal.CalIO.ColorSpace
{
    public class GamutVolume : INotifyPropertyChanged
    {
        /// <summary>
        /// Points keyed by RGB_XYZ_LAB.GetRGBKey; it is replaced on every initialization and is
        /// empty for the "NONE" volume.
        /// </summary>
        public Dictionary<string, RGB_XYZ_LAB> Gamut;
        public bool HasValidBoundary = false;
        private Tesselation _Tesselation;
        private bool _isTarget;
        private CalGamut _gamutCoordinates;
        private IGammaFormula _gammaFormula;

        public string _gamutName;
        public string GamutName
        {
            get { return _gamutName; }
            set { _gamutName = value; OnPropertyChanged(); }
        }

        public CalGamut GetCalGamut()
        {
            return _gamutCoordinates;
        }

        public bool IsTarget { get { return _isTarget; } }

        public bool ShowInSelector { get { return _showInSelector; } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Edge points ordered by hue angle; PolarHueMap maps each whole degree 0..359 to a
        /// boundary point at that degree plus 0.5.
        /// </summary>
        public List<LPoint> HueBoundary = new List<LPoint>();
        public Dictionary<int, LPoint> PolarHueMap = new Dictionary<int, LPoint>();
        public List<LPoint> ColorCorners = new List<LPoint>();
        /// <summary>
        /// Hue distance, in the same degree units as theta, below which an existing boundary point
        /// is used as is instead of interpolating.
        /// </summary>
        private double CloseEnoughHueThreshold = 0.01;

        private bool _showInSelector = true;
        private double _minY = default_minY;
        private double _maxY = default_maxY;
        /// <summary>
        /// Grey-step levels used on each axis; the default is 11 levels from 0 to 255, and the cube
        /// path replaces it with the levels that were measured.
        /// </summary>
        public List<int> gsv = default_gsv;
        private static List<int> default_gsv = new List<int>() { 0, 26, 51, 76, 102, 128, 153, 178, 204, 230, 255 };
        public static readonly string CubeData = "Cube Data";
        public static readonly string Target = "Target";
        public static readonly string EmptyGamut = "NONE";
        private static double default_maxY = 10000d;
        private static double default_minY = 0.01;
        /// <summary>
        /// Shared registry filled by AddGamutVolumesFromCalmanCalcs.
        /// </summary>
        public static List<GamutVolume> CalculatedGamutVolumes = new List<GamutVolume>();

        /// <summary>
        /// A non-null targetName makes this a target volume, which reads the Target_* fields of
        /// each measurement; a null cubeData produces an empty volume named "NONE" with no boundary
        /// and no tesselation built yet.
        /// </summary>
        public GamutVolume(CubeDataSet cubeData, CalGamut calGamut, string targetName = null)
        {
            _isTarget = (targetName != null);
            _gamutCoordinates = calGamut;
            if (cubeData == null)
            {
                _gamutName = EmptyGamut;
                Gamut = new Dictionary<string, RGB_XYZ_LAB>();
                return;
            }
            InitializeCubeData(cubeData, targetName);
        }

        /// <summary>
        /// A non-target name is set through the field and raises no PropertyChanged; a target name
        /// goes through GamutName and raises it.
        /// </summary>
        private void InitializeCubeData(CubeDataSet cubeData, string name = null)
        {
            if (!_isTarget)
                _gamutName = GamutVolume.CubeData;
            else if (!string.IsNullOrEmpty(name))
                GamutName = name;

            // Also overwrites gsv through the out parameter, even when too few levels are found.
            Gamut = GetColorSpaceSurfaceData(cubeData, _isTarget, out gsv);
            // CalcBoundary still runs on failure so that boundary lists left from an earlier load
            // are cleared.
            if (Gamut.Values.Count < 2)
            {
                AppLogger.LogMessage(LoggingCategory.Error, "Failed load Gamut Volume for " + GamutName + " with gsv=(" + string.Join(",", gsv) + ").");
                CalcBoundary();
                _Tesselation = null;
                return;
            }
            CalcBoundary();
            _Tesselation = new Tesselation(this);
        }

        public void ResetGamutVolume(CubeDataSet cubeData, CalGamut calGamut, string name = null)
        {
            _gamutCoordinates = calGamut;
            InitializeCubeData(cubeData, name);

        }

        public GamutVolume(CalGamut gamutCoordinates, IGammaFormula gammaFormula, string name, bool showInSelector)
        {
            _showInSelector = showInSelector;
            _gamutCoordinates = gamutCoordinates;
            _gammaFormula = gammaFormula;

            if (!string.IsNullOrWhiteSpace(name))
                _gamutName = name;
            else _gamutName = string.Format("{0} {1}", gamutCoordinates.GamutName, gammaFormula.GammaFormulaType);
            InitializeColorspaceData();
        }

        /// <summary>
        /// Matches the same instances first; a CustomGamma formula can match only by instance, and
        /// any other formula matches by gamut name plus formula type.
        /// </summary>
        public bool IsMatch(CalGamut gamut, IGammaFormula formula)
        {
            if (_gamutCoordinates == gamut && _gammaFormula == formula)
                return true;
            else if (formula.GammaFormulaType == GammaFormulas.CustomGamma)
                return false;
            else if (_gamutCoordinates.GamutName == gamut.GamutName && _gammaFormula.GammaFormulaType == formula.GammaFormulaType)
                return true;
            else return false;

        }

        /// <summary>
        /// Recomputes the surface from _gamutCoordinates, _gammaFormula, the Y range and gsv, then
        /// rebuilds the boundary and tesselation as the cube path does.
        /// </summary>
        private void InitializeColorspaceData()
        {
            Gamut = GetColorSpaceSurfaceData(_gamutCoordinates, _gammaFormula, _minY, _maxY, gsv);
            if (Gamut.Values.Count < 2)
            {
                AppLogger.LogMessage(LoggingCategory.Error, "Failed to Load Colorspace Data.");
                CalcBoundary();
                _Tesselation = null;
                return;
            }
            CalcBoundary();
            _Tesselation = new Tesselation(this);
        }

        /// <summary>
        /// The expensive rebuild runs only if the Y range or the levels changed; levels are
        /// compared by their joined text, for example "0,26,51,...,255", so equal contents in a
        /// different list still count as unchanged.
        /// </summary>
        public void RescaleColorSpaceData(double minY, double maxY, List<int> newGsv)
        {
            var needInit = false;
            if (minY != _minY)
            {
                _minY = minY;
                needInit = true;
            }
            if (maxY != _maxY)
            {
                _maxY = maxY;
                needInit = true;
            }
            var gsvStr = string.Join(",", gsv);
            var newGsvStr = string.Join(",", newGsv);
            if (gsvStr != newGsvStr)
            {
                gsv = newGsv;
                needInit = true;
            }

            if (needInit)
                InitializeColorspaceData();
        }

        /// <summary>
        /// Works out the grey-step levels from the data itself and returns an empty dictionary when
        /// fewer than five usable levels exist; specGSV is still set in that case.
        /// </summary>
        public static Dictionary<string, RGB_XYZ_LAB> GetColorSpaceSurfaceData(CubeDataSet cubeData, bool isTarget, out List<int> specGSV)
        {
            var data = new Dictionary<string, RGB_XYZ_LAB>();
            var whitePoint = new XnYnZn(cubeData.ColorSpace.White_X, cubeData.ColorSpace.White_Y, cubeData.ColorSpace.White_Z);
            List<int> gsv = null;
            int measuredMin = 0;
            int measuredMax = 255;

            // First, get all GSV's with more than 6 measurements
            var gsvGroups = cubeData.Measurements
                .GroupBy(p => (int)p.RedIndex)
                .ToDictionary(
                    g => g.Key,
                    g => g.Count()
                );

            // A red level counts only if it has more than six measurements, for example a level
            // with 7 readings is kept and one with 6 is dropped.
            gsv = gsvGroups
                .Where(kvp => kvp.Value > 6)
                .Select(kvp => kvp.Key)
                .OrderBy(i => i)
                .ToList();
            specGSV = gsv.ToList();

            // The smallest and largest kept levels become min and max for the corner and edge
            // flags, so a cube measured from 16 to 235 is classified against those values.
            if (gsv.Count >= 5)
            {
                measuredMin = gsv.First();
                measuredMax = gsv.Last();
            }
            else return data;

            // Only points whose three indices are all kept levels are used, in R, G, B order,
            // which is also the order CalcBoundary sees them in.
            foreach (var m in cubeData.Measurements
                .Where(m => gsv.Contains(m.RedIndex) && gsv.Contains(m.GreenIndex) && gsv.Contains(m.BlueIndex))
                .OrderBy(m => m.RedIndex)
                .ThenBy(m => m.GreenIndex)
                .ThenBy(m => m.BlueIndex))
            {
                RGB_XYZ_LAB xyz;
                if (!isTarget)
                    xyz = new RGB_XYZ_LAB(m.RedIndex, m.GreenIndex, m.BlueIndex, m.Xn, m.Yn, m.Zn, m.L, m.a, m.b, measuredMin, measuredMax);
                else
                    xyz = new RGB_XYZ_LAB(m.RedIndex, m.GreenIndex, m.BlueIndex, m.Target_Xn, m.Target_Yn, m.Target_Zn, m.Target_L, m.Target_a, m.Target_b, measuredMin, measuredMax);
                // Dictionary.Add throws if two measurements share the same R, G, B triple.
                data.Add(RGB_XYZ_LAB.GetRGBKey(m.RedIndex, m.GreenIndex, m.BlueIndex), xyz);
            }
            // Replaces the L*a*b* copied from the measurement with values adapted to D50 from this
            // data set's white point.
            D50Adjustment(data, whitePoint);


            return data;
        }

        /// <summary>
        /// Samples only the cube surface: with the default 11 levels that is 11³ − 9³ = 1331 − 729
        /// = 602 points.
        /// </summary>
        public Dictionary<string, RGB_XYZ_LAB> GetColorSpaceSurfaceData(CalGamut gamutCoordinates, IGammaFormula gammaFormula, double minY, double maxY, List<int> gsv)
        {
            var data = new Dictionary<string, RGB_XYZ_LAB>();

            var whitePoint = new XnYnZn(gamutCoordinates.White.Xn, gamutCoordinates.White.Yn, gamutCoordinates.White.Zn);
            var min = gsv.Min();
            var max = gsv.Max();

            foreach (var ri in gsv)
            {
                foreach (var gi in gsv)
                {
                    foreach (var bi in gsv)
                    {
                        if (ri == min || ri == max || gi == min || gi == max || bi == min || bi == max)
                        {
                            // Each level is turned into its percent position between min and max
                            // divided by 100, then fed to the gamma and gamut model to get XYZ
                            // within minY..maxY.
                            var rNorm = Utility.GetPercentActualFromRange(ri, min, max) / 100d;
                            var gNorm = Utility.GetPercentActualFromRange(gi, min, max) / 100d;
                            var bNorm = Utility.GetPercentActualFromRange(bi, min, max) / 100d;
                            var stim = new StimulusRGB(rNorm, gNorm, bNorm);

                            var calcedXYZ = GetTargetXYZ_FromStimulus(stim, gamutCoordinates, gammaFormula, minY, maxY, false);
                            double L, A, B, cRad, cDeg;
                            // This Lab relative to the source white is overwritten below by
                            // D50Adjustment.
                            Formulas.LabCH(calcedXYZ.Xn, calcedXYZ.Yn, calcedXYZ.Zn, whitePoint.Xn, whitePoint.Yn, whitePoint.Zn, out L, out A, out B, out cRad, out cDeg);
                            var xyz = new RGB_XYZ_LAB(ri, gi, bi, calcedXYZ.Xn, calcedXYZ.Yn, calcedXYZ.Zn, L, A, B, min, max);
                            data.Add(RGB_XYZ_LAB.GetRGBKey(ri, gi, bi), xyz);
                        }
                    }
                }
            }
            D50Adjustment(data, whitePoint);

            return data;
        }

        /// <summary>
        /// D50 Adjust the Lab Color based on measured/stimulus white point
        /// <para>calculates L*, a*, b* from CIE1931 XYZ</para>	
        /// </summary>
        /// <param name="data"></param>
        public static void D50Adjustment(Dictionary<string, RGB_XYZ_LAB> data, XnYnZn white)
        {
            // One Bradford matrix from the given white to D50 is built and reused for every point.
            var D50_matrix = GetBradfordMatrixToD50(white.Xn, white.Yn, white.Zn);
            foreach (var xyz in data.Values)
            {
                // Only L, a and b are updated; the stored X, Y and Z keep their unadapted values.
                var adapted = ApplyAdaptation(new double[] { xyz.X, xyz.Y, xyz.Z }, D50_matrix);
                var xn = adapted[0];
                var yn = adapted[1];
                var zn = adapted[2];

                double L, a, b, r, theta;
                Formulas.LabCH(xn, yn, zn, WhitePoints.D50.Xn, WhitePoints.D50.Yn, WhitePoints.D50.Zn, out L, out a, out b, out r, out theta);
                xyz.L = L;
                xyz.a = a;
                xyz.b = b;
            }
        }


        /// <summary>
        /// Resets the flag and lists first so that a failed or short boundary never leaves stale
        /// data in them; PolarHueMap is not cleared here.
        /// </summary>
        public void CalcBoundary()
        {
            HasValidBoundary = false;
            HueBoundary.Clear();
            ColorCorners.Clear();

            // Fewer than two edge points cannot form a segment, so the method returns with
            // HasValidBoundary false.
            var boundary = this.Gamut.Values.Where(g => g.isColorEdge).ToList();
            if (boundary.Count < 2)
            {
                return;
            }
            foreach (var item in boundary)
            {
                var p = new LPoint(item.a, item.b, item.L);
                // Only a point that repeats the a,b of the previous kept point is skipped, so
                // duplicates that are not adjacent in dictionary order stay in the list.
                if (!HueBoundary.Any() || HueBoundary.Last().a != p.a || HueBoundary.Last().b != p.b)
                {
                    HueBoundary.Add(p);
                    if (item.IsColorCorner)
                        ColorCorners.Add(p);
                }
            }
            if (HueBoundary.Count < 2)
            {
                return;
            }


            //Sort Hue Boundary Points by theta
            HueBoundary = HueBoundary.OrderBy(b => b.theta).ToList();

            // Each whole degree is sampled at its centre, for example degree 10 uses hue 10.5.
            for (int degrees = 0; degrees < 360; degrees++)
            {
                var hTarget = degrees + 0.5;
                // pointA is the last boundary point below the target hue; when there is none it
                // wraps to the highest-hue point, which closes the ring at 0 degrees.
                var pointA = HueBoundary.LastOrDefault(b => b.theta < hTarget);
                if (pointA == null)
                    pointA = HueBoundary.Last();

                if (Math.Abs(pointA.theta - hTarget) < CloseEnoughHueThreshold)
                    PolarHueMap[degrees] = pointA;
                else
                {
                    // pointB is the first point above the target, wrapping to the lowest-hue point
                    // past the top of the range.
                    var pointB = HueBoundary.FirstOrDefault(b => b.theta > hTarget);
                    if (pointB == null)
                        pointB = HueBoundary.First();
                    if (Math.Abs(pointB.theta - hTarget) < CloseEnoughHueThreshold)
                        PolarHueMap[degrees] = pointB;
                    else
                    {
                        // The hue line through the origin is y = tan(h)·x, intersected with the
                        // segment line through A and B in the a*b* plane.
                        var slopeTarget = Math.Tan(Formulas.degreesToRadians(hTarget));
                        double x, y;
                        // When no intersection is found, this degree keeps whatever entry
                        // PolarHueMap already had.
                        if (Formulas.FindIntersection(slopeTarget, 0, pointA.a, pointA.b, pointB.a, pointB.b, out x, out y))
                        {
                            var intersection = new LPoint(x, y);
                            // L is interpolated linearly along a, for example with A.a=10, B.a=20
                            // and x=12.5 the fraction is 0.25 and L = 0.25·B.L + 0.75·A.L; a
                            // vertical segment uses b instead to avoid dividing by zero.
                            if (pointA.a != pointB.a)
                            {
                                var interpolationDelta1 = (x - pointA.a) / (pointB.a - pointA.a);
                                intersection.L = pointB.L * interpolationDelta1 + pointA.L * (1 - interpolationDelta1);
                            }
                            else
                            {
                                var interpolationDelta2 = (y - pointA.b) / (pointB.b - pointA.b);
                                intersection.L = pointB.L * interpolationDelta2 + pointA.L * (1 - interpolationDelta2);
                            }

                            PolarHueMap[degrees] = intersection;
                        }
                    }
                }
            }
            // The boundary counts as valid only with more than 12 distinct edge points.
            if (HueBoundary.Count > 12)
                HasValidBoundary = true;
        }

        /// <summary>
        /// Finds an L value for an a*b* position by scaling between 100 at the centre and the
        /// boundary L at the ring for that hue.
        /// </summary>
        public double GetSurfaceLvalue(double x, double y)
        {
            double r, theta;
            Formulas.CartesianToPolar(x, y, out r, out theta);
            // The floored angle is used directly as a PolarHueMap key, so it must fall in 0..359
            // and that degree must have been filled.
            var index = (int)Math.Floor(theta);
            var L = this.PolarHueMap[index].L;
            var hueR = this.PolarHueMap[index].r;
            // Distance from the centre as a fraction of the boundary radius at this hue, capped at
            // 1 so points outside the gamut get the boundary value.
            var rat = r / hueR;
            if (rat > 1.0)
                rat = 1.0;

            //Flip Y because Tableau
            var delta = 100 - L;
            // For example boundary L=60 and ratio 0.5 gives 100 − 0.5·40 = 80.
            return 100 - (rat * delta);
        }

        /// <summary>
        /// Created lazily, so an empty or failed volume gets a tesselation only when one is first
        /// requested.
        /// </summary>
        public Tesselation Tesselation
        {
            get
            {
                if (_Tesselation == null)
                    _Tesselation = new Tesselation(this);

                return _Tesselation;
            }
        }

        /// <summary>
        /// Each call builds a new volume and appends it to CalculatedGamutVolumes; this method does
        /// not check whether a matching volume is already there.
        /// </summary>
        public static GamutVolume AddGamutVolumesFromCalmanCalcs(CalGamut gamutCoordinates, IGammaFormula gammaFormula, string name, bool showInSelector = true)
        {
            var gamutRef = new GamutVolume(gamutCoordinates, gammaFormula, name, showInSelector);
            CalculatedGamutVolumes.Add(gamutRef);
            return gamutRef;
        }

        /// <summary>
        /// Each entry picks the first supported gamut whose name contains the given text and pairs
        /// it with a gamma formula; an entry is skipped when no gamut matches, and the same gamut
        /// can feed several entries.
        /// </summary>
        public static void PopulateCommonGamutVolumes(List<CalGamut> supportedGamuts)
        {

            var gamut = supportedGamuts.FirstOrDefault(g => g.GamutName.Contains("BT.2020 SDR"));
            if (gamut != null)
            {
                var formula = GammaFormulaGenerator.GetGammaController(GammaFormulas.ST_2084_HDR, null);
                GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, formula, "BT.2020, D65, ST.2084");
            }

            gamut = supportedGamuts.FirstOrDefault(g => g.GamutName.Contains("BT.2020 SDR"));
            if (gamut != null)
            {
                var formula = GammaFormulaGenerator.GetGammaController(GammaFormulas.ITU_BT1886, null);
                GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, formula, "BT.2020, D65, BT.1886");
            }

            gamut = supportedGamuts.FirstOrDefault(g => g.GamutName.Contains("Adobe"));
            if (gamut != null)
            {
                var gammaFormula = GammaFormulaGenerator.GetGammaController(GammaFormulas.PowerFunction, null);
                (gammaFormula as GammaPower).Exponent = 2.1992;
                GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, gammaFormula, "Adobe RGB, D65, Power 2.1992");
            }

            gamut = supportedGamuts.FirstOrDefault(g => g.GamutName.Contains("D65, P3"));
            if (gamut != null)
            {
                var formula = GammaFormulaGenerator.GetGammaController(GammaFormulas.ST_2084_HDR, null);
                GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, formula, "P3, D65, ST.2084");
            }

            gamut = supportedGamuts.FirstOrDefault(g => g.GamutName.Contains("DCI v1.2"));
            if (gamut != null)
            {
                var gammaFormula = GammaFormulaGenerator.GetGammaController(GammaFormulas.PowerFunction, null);
                (gammaFormula as GammaPower).Exponent = 2.6;
                GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, gammaFormula, "P3, DCI, Power 2.6");
            }

            gamut = supportedGamuts.FirstOrDefault(g => g.GamutName.Contains("D65, P3"));
            if (gamut != null)
            {
                var formula = GammaFormulaGenerator.GetGammaController(GammaFormulas.PowerFunction, null);
                GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, formula, "P3, D65, Power 2.2");
            }

            gamut = supportedGamuts.FirstOrDefault(g => g.GamutName.Contains("D65, HD BT.709"));
            if (gamut != null)
            {
                var formula = GammaFormulaGenerator.GetGammaController(GammaFormulas.ITU_BT1886, null);
                GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, formula, "Rec.709, D65, BT.1886");
            }

            gamut = supportedGamuts.FirstOrDefault(g => g.GamutName.Contains("sRGB"));
            if (gamut != null)
            {
                var formula = GammaFormulaGenerator.GetGammaController(GammaFormulas.StudioRGB, null);
                GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, formula, "Rec.709, D65, sRGB");
            }

            gamut = supportedGamuts.FirstOrDefault(g => g.GamutName.Contains("D65, SD SMPTE C"));
            if (gamut != null)
            {
                var formula = GammaFormulaGenerator.GetGammaController(GammaFormulas.ITU_BT1886, null);
                GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, formula, "SMPTE C, D65, BT.1886");
            }

            gamut = supportedGamuts.FirstOrDefault(g => g.GamutName.Contains("D65, SD PAL"));
            if (gamut != null)
            {
                var formula = GammaFormulaGenerator.GetGammaController(GammaFormulas.ITU_BT1886, null);
                GamutVolume.AddGamutVolumesFromCalmanCalcs(gamut, formula, "PAL, D65, BT.1886");
            }
        }
    }
}
