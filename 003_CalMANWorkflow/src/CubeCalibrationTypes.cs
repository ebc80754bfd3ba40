/*
 * Declares the cube calibration kinds, with Lighting_LUT numbered zero.
 */
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public enum CubeCalibrationTypes
    {
        Lighting_LUT = 0,
        iRP_Time,
        iRP_Point,
        InteractativeCal
    }

}
