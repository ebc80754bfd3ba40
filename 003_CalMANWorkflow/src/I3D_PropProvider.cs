/*
 * Supplies a 3D chart with the current CIE configuration and with reflected PropertyInfo accessors
 * for the target and measured X, Y and Z values. Change notification comes through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Reflection;

namespace CalMAN_Workflow
{
    public interface I3D_PropProvider : INotifyPropertyChanged
    {
        CIE_Type_Config CurrentCIEInfo { get; }

        PropertyInfo Target_X_Prop { get; set; }
        PropertyInfo Target_Y_Prop { get; set; }
        PropertyInfo Target_Z_Prop { get; set; }

        PropertyInfo X_Prop { get; set; }
        PropertyInfo Y_Prop { get; set; }
        PropertyInfo Z_Prop { get; set; }
    }
}
