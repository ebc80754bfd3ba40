using System.IO;
using System.Linq;

using Cal.CalIO;
using CalAppPlatform;

namespace CalMAN_Workflow
{
    /// <summary>
    /// One auto calibration of the display: the engine's calibration of its type, built over the
    /// IO context's data and options and wrapped for the IO queue. A cube with no cube type takes
    /// the calibration its context's cube description calls for; Lighting_LUT builds the LUT from
    /// the read ramps.
    /// </summary>
    public class AutoCalSetting : IAutoCalSetting
    {
        const double DeltaE_Target = 1.0;
        readonly DisplayHardwareResponse display;

        public AutoCalSetting(AutoCalTypes calType, DisplayHardwareResponse display)
        {
            CalType = calType;
            this.display = display;
        }

        public AutoCalTypes CalType { get; private set; }

        public CubeCalibrationTypes? CubeType { get; set; }

        public bool IsCancled { get; set; }

        public bool IsValidHardware
        {
            get
            {
                switch (CalType)
                {
                    case AutoCalTypes.CutsAndGains:
                        return display.SupportsGains;
                    case AutoCalTypes.Gamut:
                    case AutoCalTypes.GamutSaturation:
                        return display.Controls.GamutCoords != CMS_ControlPoints.None;
                    case AutoCalTypes.Cube:
                        return (CubeType == CubeCalibrationTypes.Lighting_LUT ? display.Display.AutoCalPoints : display.Display.Cube_LUT) != null;
                }
                return true;
            }
        }

        public ICalCommand GetCommand(CalAppContext theAppContext, CalContext IO_Context)
        {
            CalData data = IO_Context.Data;
            IOptions options = IO_Context.Options;
            DisplayCommand command;
            switch (CalType)
            {
                case AutoCalTypes.CutsAndGains:
                    command = new GrayscaleCutsGains(data.GrayScaleData.Measurements.First(), data.GrayScaleData.Measurements.Last(), display, options, DeltaE_Target, DeltaEFormulas.Delta_E_JNCD, RunType.Interactive);
                    break;
                case AutoCalTypes.Gamut:
                    command = new FullGamutAutoCal(data.GamutData, display, options, DeltaE_Target, DeltaEFormulas.dE2000);
                    break;
                case AutoCalTypes.GamutSaturation:
                    command = new FullGamutSaturationAutoCal(data.GamutSaturationData, display, options, DeltaE_Target, DeltaEFormulas.dE_JND, 0.75);
                    break;
                case AutoCalTypes.Cube:
                    bool isLighting = CubeType == CubeCalibrationTypes.Lighting_LUT;
                    CubeCalibrationParameters parameters = new CubeCalibrationParameters(display, data.CubeData, options, isLighting);
                    if (isLighting)
                        command = new RampsBasedLUT(parameters, Path.GetTempFileName(), data.GamutData);
                    else if (options.SelectedCubeDescription?.CubeType == CubeDescriptionTypes.WhiteOnly)
                        command = new MatrixBasedLUT(parameters);
                    else
                        command = new HardwareLUT_CubeAutoCal(parameters);
                    break;
                default:
                    command = new GrayscaleFull_Standard_Cal(display, data.GrayScaleData, options, DeltaE_Target, DeltaEFormulas.de_ITP);
                    break;
            }
            return new ContextIOCommand(command, IO_Context);
        }
    }
}
