/*
 * Lists the requests a child window can raise: help, properties, send to front and send to back.
 */
using System.Windows;
using System.Windows.Forms;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    public enum ChildWindowRequestType
    {
        HelpRequest,
        PropertiesRequest,
        SendToFront,
        SendToBack


    }
}
