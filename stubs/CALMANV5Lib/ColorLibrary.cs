// Stands in for the engine's ColorLibrary coclass (CALMANV5Lib.ColorLibrary / ColorLibraryClass): it keeps
// the target it is given, but its file transforms (CGT, CVT, MDFF generation) are the engine's and are not
// available here: each answers that it failed (0).
namespace CALMANV5Lib
{
    public class ColorLibrary
    {
        public double[] White { get; private set; }
        public double[] Red { get; private set; }
        public double[] Green { get; private set; }
        public double[] Blue { get; private set; }
        public short MeterID { get; private set; }
        public short GammaType { get; private set; }
        public double GammaExponent { get; private set; }
        public short BitDepth { get; private set; }
        public double Luminance { get; private set; }
        public double BlackLevel { get; private set; }
        public short AdjustBlack { get; private set; }
        public short MDFFDataRange { get; private set; }
        public short ValidateMDFF { get; private set; }
        public short SkipPQClipping { get; private set; }
        public short SkipPeakRGB { get; private set; }
        public string CGTCommand { get; private set; }
        public string TargetDescription { get; private set; }

        public int Create() => 1;
        public void Destroy() { }

        public int ExecuteCVT(string mdffIn, string mdffOut, short flag) => 0;
        public int ExecuteCGT(string mdffIn, string mdffOut, short flag) => 0;
        public int GenerateMDFF(string csvPath, string mdffPath) => 0;
        public int GenerateMDFF_PQ(string colorsetCsv, string outputMdff, string gamutMdff, short flag) => 0;

        public int SetCGTCommand(string command) { CGTCommand = command; return 1; }
        public int SetTargetDescription(string description) { TargetDescription = description; return 1; }
        public void SetGamut(double[] white, double[] red, double[] green, double[] blue) { White = white; Red = red; Green = green; Blue = blue; }
        public void SetMeterID(short id) { MeterID = id; }
        public void SetGammaType(short type) { GammaType = type; }
        public void SetGammaExponent(double exponent) { GammaExponent = exponent; }
        public void SetBitDepth(short depth) { BitDepth = depth; }
        public void SetLuminance(double luminance) { Luminance = luminance; }
        public void SetBlackLevel(double level) { BlackLevel = level; }
        public void SetAdjustBlack(short value) { AdjustBlack = value; }
        public void SetMDFFDataRange(short value) { MDFFDataRange = value; }
        public void SetValidateMDFF(short value) { ValidateMDFF = value; }
        public void SetSkipPQClipping(short value) { SkipPQClipping = value; }
        public void SetSkipPeakPRGB(short value) { SkipPeakRGB = value; }
    }

    /// <summary>The coclass name of ColorLibrary.</summary>
    public class ColorLibraryClass : ColorLibrary { }
}
