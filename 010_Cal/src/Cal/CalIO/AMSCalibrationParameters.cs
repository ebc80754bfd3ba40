/*
 * Bundles the inputs and tunable settings for an AMS calibration run: the hardware response and
 * its display, the AMS data set, options, and the cube controls chosen from that display. It also
 * carries thresholds and flags, whose defaults are set at construction.
 */
namespace Cal.CalIO
{
    public class AMSCalibrationParameters
    {
        #region Properties
        public DisplayHardwareResponse HardwareResponse { get; private set; }
        public AMSDataSet AMSData { get; private set; }
        public IOptions OptionInfo { get; private set; }

        public CalDisplay Display
        {
            get
            {
                if (HardwareResponse != null)
                    return HardwareResponse.Display;
                return null;
            }
        }

        public CubeLUT_Control CubeControls { get; private set; }

        public bool AdjustWhiteLuminance { get; set; }
        public bool Use10BitStep { get; set; }

        private double _DLC_Threshold = 1.0;
        public double DLC_Threshold
        {
            get { return _DLC_Threshold; }
            set
            {
                // Values at or below 1.0 are ignored, so setting 0.8 leaves the previous value
                // (1.0 by default), while 2.5 is stored.
                if (value > 1.0)
                    _DLC_Threshold = value;
            }
        }

        private int _DLC_MaxPoints = 1000;
        public int DLC_MaxPoints
        {
            get { return _DLC_MaxPoints; }
            set { _DLC_MaxPoints = value; }
        }

        public DeltaEFormulas DeltaE_Formula { get; set; }
        public double CubeDE_Threshold { get; set; }
        public double GsDE_Threshold { get; set; }

        public bool IncludeProfielData { get; set; }

        #endregion

        #region Constructor

        public AMSCalibrationParameters(DisplayHardwareResponse hwResponse, AMSDataSet cubeData, IOptions optionInfo, bool isVirtual)
        {
            HardwareResponse = hwResponse;
            AMSData = cubeData;
            OptionInfo = optionInfo;
            // Display is dereferenced here, so hwResponse must be non-null and carry a display; a
            // virtual run takes the display's auto-cal points instead of its cube LUT.
            if (isVirtual)
                CubeControls = Display.AutoCalPoints;
            else
                CubeControls = Display.Cube_LUT;
            // These defaults can be overridden through the public setters after construction.
            AdjustWhiteLuminance = true;
            Use10BitStep = false;
            DeltaE_Formula = DeltaEFormulas.dE2000;
            CubeDE_Threshold = 0.5;
            GsDE_Threshold = 0.5;
        }

        #endregion
    }
}
