/*
 * Holds the inputs for a cube calibration run. The hardware response, cube data, options and cube
 * LUT controls are fixed at construction, while the delta E settings and thresholds stay settable.
 * CubeControls comes from the display's AutoCalPoints for a virtual run and from its Cube_LUT
 * otherwise. The constructor therefore needs a non-null hwResponse whose Display is set.
 */
namespace Cal.CalIO
{
    public class CubeCalibrationParameters
    {
        public DisplayHardwareResponse HardwareResponse { get; private set; }
        public CubeDataSet CubeData { get; private set; }
        public IOptions OptionInfo { get; private set; }
        public CubeLUT_Control CubeControls { get; private set; }

        public bool AdjustWhiteLuminance { get; set; }
        public bool Use10BitStep { get; set; }
        public DeltaEFormulas DeltaE_Formula { get; set; }

        public double CubeDE_Threshold { get; set; }
        /// <summary>
        /// Never set in the constructor, so it stays 0.0 until assigned.
        /// </summary>
        public double GsDE_Threshold { get; set; }

        public bool IncludeProfielData { get; set; }

        public CalDisplay Display
        {
            get
            {
                // Returns null when there is no hardware response, instead of throwing.
                if (this.HardwareResponse != null)
                    return this.HardwareResponse.Display;
                else
                    return null;
            }
        }

        double _DLC_Threshold = 1.0;
        int _DLC_MaxPoints = 1000;

        public CubeCalibrationParameters(DisplayHardwareResponse hwResponse, CubeDataSet cubeData, IOptions optionInfo, bool isVirtual)
        {
            this.HardwareResponse = hwResponse;
            this.CubeData = cubeData;
            this.OptionInfo = optionInfo;
            this.CubeControls = isVirtual ? this.Display.AutoCalPoints : this.Display.Cube_LUT;

            this.AdjustWhiteLuminance = true;
            this.Use10BitStep = false;
            this.DeltaE_Formula = DeltaEFormulas.dE2000;
            this.CubeDE_Threshold = 0.5;
        }
        /// <summary>
        /// The setter ignores any value not above 1.0, so the threshold can only be raised from its
        /// 1.0 default. Example: assigning 0.5 leaves 1.0, while assigning 1.5 stores 1.5.
        /// </summary>
        public double DLC_Threshold { get { return _DLC_Threshold; } set { if (value > 1.0) { _DLC_Threshold = value; }; } }
        public int DLC_MaxPoints { get { return _DLC_MaxPoints; } set { _DLC_MaxPoints = value; } }
    }
}
