/*
 * Read-only contract implemented by CSV_Log_CompareNode and CSV_Lut_CompareNode, exposing grid
 * indices, the packed node index, target and interpolated XYZ, the current error, and the t- and
 * m-prefixed channel values.
 */
using Cal.CalIO;

namespace Util_App_AutoCal_LogViewer
{
    public interface ICSV_Log_CompareNode
    {
        ushort RedIndex { get;}
        ushort GreenIndex { get; }
        ushort BlueIndex { get; }


        DeltaEs ErrorInfo { get; }
        XnYnZn_xy TargetXnYnZn { get;}
        XnYnZn_xy InterpXnYnZn { get;}

        ulong NodeIndex { get; }

        double tRed { get; }
        double tGreen { get; }
        double tBlue { get; }
        double mRed { get; }
        double mGreen { get; }
        double mBlue { get; }
    }
}
