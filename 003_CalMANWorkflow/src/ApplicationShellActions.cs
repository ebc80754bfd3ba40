/*
 * Declares the commands that an application-shell action can name. They cover opening and closing
 * the side panels and the pattern windows, opening the hardware panels, editing the current
 * calibration records, creating display systems, help and configuration, setting the application
 * and start modes, starting a session, finding devices or clients, and exiting.
 */
using System.Windows.Forms;
using System.Windows;

using Cal.CalIO;

namespace CalMAN_Workflow
{
    public enum ApplicationShellActions
    {
        CloseLeftPanel = 0,
        CloseRightPanel,

        OpenLeftPanel,
        OpenRightPanel,

        OpenPatternWindow,
        OpenPatternWindow_FS_Secondary,

        OpenMeterPanel,
        OpenMeterInitPanel,
        OpenSourcePanel,
        OpenDisplayPanel,
        OpenDisplayDDCPanel,

        EditCalibration,
        EditCurrentIdentity,
        EditCurrentCalibrator,
        EditCurrentClient,
        EditCurrentLocation,
        EditCurrentDisplaySystem,
        EditCurrentDisplay,



        NewDisplaySystem,
        NewDisplaySystemArray,

        ShowHelp,
        OpenHelpTopic,

        ShowConfig,

        SET_APP_MODE,

        Set_App_Start_Mode,

        Start_Calibration_Session,

        FindMeter,

        FindMeterUSB,

        FindSource,

        FindDisplay,

        FindClient,

        ExitApplication
        
    }

}
