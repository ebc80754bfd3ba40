/*
 * Declares how a gamut outline is drawn: none, shaded or wireframe. A second enum gives the
 * outline detail levels from Low to VeryHigh.
 */
using System.Windows;
using System.Windows.Forms;
namespace CalMAN_Workflow
{
    public enum GamutOutlineTypes
    {
        None=0,
        Shaded,
        Wireframe
    }

    public enum GamutOutlineComplexities
    {
        Low = 0,
        Medium,
        High,
        VeryHigh
    }
}
