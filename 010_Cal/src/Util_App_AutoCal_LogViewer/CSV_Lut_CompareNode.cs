/*
 * Compares one RGB grid node of a LUT against a logged measurement. The constructor derives an
 * expected XYZ from the node's code values through the calibration gamut and gamma. SetLogResults
 * then records the logged RGB and XYZ and scores them against that expected value.
 * SetInterpResults records a second RGB triple and scores it, with GetXYZ turning RGB percentages
 * into XYZ through the native gamma and gamut. SetLogResults has to run first, because
 * SetInterpResults reads the tRed, tGreen, tBlue and TargetXnYnZn it sets.
 */
using System.Linq;
using Cal.CalIO;

namespace Util_App_AutoCal_LogViewer
{
    public class CSV_Lut_CompareNode : ICSV_Log_CompareNode
    {
        private readonly CalGamut CalGamutCoords;
        private readonly IGammaFormula CalGamma;
        private readonly CalGamut NativeGamut;
        private readonly IGammaFormula NativeGamma;
        private readonly double MinY;
        private readonly double MaxY;
        private readonly bool IsVideo = false;

        public ushort RedIndex { get; private set; }
        public ushort GreenIndex { get; private set; }
        public ushort BlueIndex { get; private set; }


        public DeltaEs ErrorInfo { get; private set; }
        public DeltaEs OrigErrorInfo { get; private set; }
        public DeltaEs ToLutErrorInfo { get; private set; }
        public DeltaEs RGBDiffErrorInfo { get; private set; }

        public XnYnZn_xy ATargetXnYnZn { get; private set; }
        public XnYnZn_xy TargetXnYnZn { get; private set; }
        public XnYnZn_xy InterpXnYnZn { get; private set; }

        public ulong NodeIndex { get; private set; }

        public double tRed { get; set; }
        public double tGreen { get; set; }
        public double tBlue { get; set; }
        public double mRed { get; set; }
        public double mGreen { get; set; }
        public double mBlue { get; set; }

        public CSV_Lut_CompareNode(ushort redIndex, ushort greenIndex, ushort blueIndex, CalGamut calGamut, IGammaFormula calGamma,
                                   CalGamut nativeGamut, IGammaFormula nativeGamma, double minY, double maxY, bool isVideo)
        {
            this.RedIndex = redIndex;
            this.GreenIndex = greenIndex;
            this.BlueIndex = blueIndex;
            this.CalGamutCoords = calGamut;
            this.CalGamma = calGamma;
            this.NativeGamut = nativeGamut;
            this.NativeGamma = nativeGamma;
            this.MinY = minY;
            this.MaxY = maxY;
            this.IsVideo = isVideo;

            this.NodeIndex = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);

            
            // The helper's percentage result is divided by 100 to give a fraction, so 50 becomes
            // 0.5.
            double redFraction = Utility.GetPercentActualFromBit(redIndex, false, isVideo) / 100;
            double greenFraction = Utility.GetPercentActualFromBit(greenIndex, false, isVideo) / 100;
            double blueFraction = Utility.GetPercentActualFromBit(blueIndex, false, isVideo) / 100;
            XnYnZn computedTarget = Formulas.ConvertSignalStimToTargetXYZ(new StimulusRGB(redFraction, greenFraction, blueFraction), calGamut, calGamma, MinY, MaxY);
            // Components are multiplied by MaxY so the XnYnZn_xy constructor receives absolute
            // values, like those passed to SetLogResults.
            this.ATargetXnYnZn = new XnYnZn_xy(computedTarget.Xn * MaxY, computedTarget.Yn * MaxY, computedTarget.Zn * MaxY, MaxY);
            this.ErrorInfo = new DeltaEs();
       }

        public void SetLogResults(double red, double green, double blue, double X, double Y, double Z)
        {
            this.tRed = red;
            this.tGreen = green;
            this.tBlue = blue;
            this.TargetXnYnZn = new XnYnZn_xy(X, Y, Z, MaxY);
            // Scores the logged XYZ against the target computed in the constructor, with the D65
            // white.
            this.OrigErrorInfo = new DeltaEs(this.TargetXnYnZn, this.ATargetXnYnZn, CalGamut.GetD65().White, MaxY);
        }

        public void SetInterpResults(double red, double green, double blue)
        {
            this.mRed = red;
            this.mGreen = green;
            this.mBlue = blue;

            // target
            XnYnZn targetXYZ = GetXYZ(tRed, tGreen, tBlue);
            // measured
            XnYnZn measuredXYZ = GetXYZ(mRed, mGreen, mBlue);
            // The change between the two modeled colors is added to the logged XYZ, so
            // InterpXnYnZn estimates what the second RGB triple would measure. For example, an Xn
            // offset of 0.02 on a logged Xn of 0.40 gives 0.42 before scaling by MaxY.
            double xOffset = measuredXYZ.Xn - targetXYZ.Xn;
            double yOffset = measuredXYZ.Yn - targetXYZ.Yn;
            double zOffset = measuredXYZ.Zn - targetXYZ.Zn;
            this.InterpXnYnZn = new XnYnZn_xy((this.TargetXnYnZn.Xn + xOffset) * MaxY, (this.TargetXnYnZn.Yn + yOffset) * MaxY, (this.TargetXnYnZn.Zn + zOffset) * MaxY, MaxY);
            this.RGBDiffErrorInfo = new DeltaEs(this.InterpXnYnZn, this.ATargetXnYnZn, CalGamut.GetD65().White, MaxY);

            // Compares the two modeled colors directly; ErrorInfo, the value exposed through the
            // interface, takes this score rather than RGBDiffErrorInfo.
            this.ToLutErrorInfo = new DeltaEs(measuredXYZ, targetXYZ, CalGamut.GetD65().White, MaxY);
            this.ErrorInfo = this.ToLutErrorInfo;
        }

        /// <summary>
        /// Inputs are channel percentages and are not clamped, so a video value below
        /// videoLowestPercent yields a negative fraction going into the EOTF.
        /// </summary>
        private XnYnZn GetXYZ(double red, double green, double blue)
        {
            double r = red;
            double g = green;
            double b = blue;
            double videoPercentScale = 85.63049853372434;
            double videoLowestPercent = 6.256109481915933;

            // if this is video, convert from video code value to PC code value
            if(IsVideo)
            {
                // videoLowestPercent maps to 0, and videoLowestPercent plus videoPercentScale maps
                // to 1.
                r = (r - videoLowestPercent) / videoPercentScale;
                g = (g - videoLowestPercent) / videoPercentScale;
                b = (b - videoLowestPercent) / videoPercentScale;
            }
            else
            {
                r /= 100.0;
                g /= 100.0;
                b /= 100.0;
            }

            // Each fraction is linearized with the native gamma, passing MinY and MaxY, then
            // converted to XYZ through the native gamut.
            double rOut = NativeGamma.EOTF(r, MinY, MaxY);
            double gOut = NativeGamma.EOTF(g, MinY, MaxY);
            double bOut = NativeGamma.EOTF(b, MinY, MaxY);
            
            return Formulas.RGBtoXYZ_(new LinearRGB(rOut, gOut, bOut), NativeGamut, MaxY);
        }
    }
}
