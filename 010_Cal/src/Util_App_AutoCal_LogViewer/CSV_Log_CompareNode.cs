/*
 * Holds one logged RGB grid node and scores an interpolated XYZ against that node's logged target
 * XYZ. The constructor packs the three indices into NodeIndex and stores the target. InterpXnYnZn
 * stays null and ErrorInfo holds a default DeltaEs until SetInterpResults runs.
 */
using Cal.CalIO;


namespace Util_App_AutoCal_LogViewer
{
    public class CSV_Log_CompareNode : ICSV_Log_CompareNode
    {
        /// <summary>
        /// Kept from construction so the interpolated XYZ is built on the same luminance scale as
        /// the target.
        /// </summary>
        private double MaxY;
        public ushort RedIndex { get; private set; }
        public ushort GreenIndex { get; private set; }
        public ushort BlueIndex { get; private set; }

        
        public DeltaEs ErrorInfo { get; private set; }
        public XnYnZn_xy TargetXnYnZn { get; private set; }
        public XnYnZn_xy InterpXnYnZn { get; private set; }

        public ulong NodeIndex { get; private set; }

        public double tRed { get; set; }
        public double tGreen { get; set; }
        public double tBlue { get; set; }
        public double mRed { get; set; }
        public double mGreen { get; set; }
        public double mBlue { get; set; }

        public CSV_Log_CompareNode(ushort redIndex, ushort greenIndex, ushort blueIndex, double csvX, double csvY, double csvZ, double maxY)
        {
            this.RedIndex = redIndex;
            this.GreenIndex = greenIndex;
            this.BlueIndex = blueIndex;

            this.MaxY = maxY;

            this.NodeIndex = Colorspace.EncodeRGB_Index(redIndex, greenIndex, blueIndex);
            this.TargetXnYnZn = new XnYnZn_xy(csvX, csvY, csvZ, maxY);
            this.ErrorInfo = new DeltaEs();
        }

        public void SetInterpResults(double X, double Y, double Z)
        {
            this.InterpXnYnZn = new XnYnZn_xy(X, Y, Z, MaxY);
            // Scores interpolated against target with the D65 white; calling again replaces both
            // values.
            this.ErrorInfo = new DeltaEs(this.InterpXnYnZn, this.TargetXnYnZn, CalGamut.GetD65().White, MaxY);
        }
    }
}
