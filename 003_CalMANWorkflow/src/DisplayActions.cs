using System;
using System.Windows.Forms;

using Cal.CalIO;

namespace CalMAN_Workflow
{
	/// <summary>
	/// ConnectionGroup Post Actions Enum: Possible actions that the ConnectionGroup can peform as a result of a pattern, 
	/// including: SetControls- setting controls on the connection, AutoCalOnSet - performing an autocal measuring routine, 
	/// or AutoCalCurrent-performing an autocal measuring routine
	/// </summary>
    public enum DisplayActions
    {
        /// <summary>
        /// NOACTION is 0, so an unset field means no action. The rest number in order; for example
        /// AUTO_CAL_CURRENT is 8 and FullReset is 14.
        /// </summary>
        NOACTION = 0,
        SETALLGRAYSCALE,
        SETALLGAMUT,
        SETALLGAMUT_SAT,
        SETALLCUBE,
        SETALLCUBE_LIGHTING,
        SET_CUTS_AND_GAINS,
        SET_LUMINANCE,

        AUTO_CAL_CURRENT,
        AUTO_CAL_SET,
        SENDGRAYSCALEDATA,
        SENDGAMUTDATA,
        CREATE_ICC,

        COMMITDISPLAYCONTROLS,


        FullReset,
        RESET_1D,
        RESET_3D,
        RESET_ICC,

        SetDatapointsByKey,
        SetClientProfileID,
        SetProperty,
        DisconnectAll,
        


    }
}
