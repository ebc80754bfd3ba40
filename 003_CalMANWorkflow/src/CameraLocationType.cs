/*
 * Declares how a camera location is set: fixed, auto target or auto measured.
 */
using Cal.CalIO;
using System.Windows.Forms;

using System.Windows;
using CalBinding;


namespace CalMAN_Workflow
{
    public enum CameraLocationType
    {
        Fixed = 0,
        Auto_Target,
        Auto_Measured
    }

}
