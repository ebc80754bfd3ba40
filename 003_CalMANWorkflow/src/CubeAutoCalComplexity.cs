/*
 * Lists the sizes of virtual LUT for cube auto-calibration, from Small, which is zero, to Custom.
 */
using System.Windows;

using Cal.CalIO;

namespace CalMAN_Workflow
{
    public enum CubeAutoCalComplexity
    {
        VirtualLUT_Small = 0,
        VirtualLUT_Medium,
        VirtualLUT_Large,
        VirtualLUT_Full,
        VirtualLUT_RampsOnly,
        VirtualLUT_Custom
    }

}
