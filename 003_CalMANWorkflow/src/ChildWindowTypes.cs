/*
 * Declares the child window kinds, which base constructors such as those of SliderWindow and
 * TextWindow receive. The members carry implicit values that count up from GRAYSCALE at zero, as
 * the trailing number comments record. Inserting a member in the middle shifts the value of every
 * member after it and makes those comments wrong. The groups cover charts, tables, commands, extra
 * controls, hardware and logic tools, editors, and the settings windows.
 */
using System.Windows;
using System.Windows.Forms;
using Cal.CalIO;
using CalBinding;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Main type used to discriminate between childwindow types:
    /// </summary>
    public enum ChildWindowTypes
    {

        GRAYSCALE = 0,          //0
        JND,                    //1
        LUMINANCE,              //2
        GAMMA,                  //3
        BRIGHTNESS,             //4
        DELTAE,                 //5
        
        CCT,                    //6

        GAMUT_CIE,              //7
        GAMUT_CIE_3D,           //8
        GAMUT_LUMINANCE,        //9
        SPECTRUM,               //10
        COLOR_COMPARATOR,       //11
        UNIFORMITY,             //12   
        ANSI,                   //13
        dE_CrossCheck,          //14
        ECIDS_Check,            //15      

        //----------------- Tables-------
        DATAGRID,               //16
        CHART_LEGEND,           //17          
        DATAFIELD,              //18

        //------------ Commands-------------
        PATTERN_WINDOW,         //19
        ACTIONBUTTON,           //20

        //------------------- extra----------
        SLIDER,                 //21
        TEXTAREA,               //22
        LABEL,                  //23

        /// <summary>
        /// DISPLAY_DATAGRID takes 24 because it comes after LABEL, not because it sits next to
        /// DATAGRID in the table group.
        /// </summary>
        DISPLAY_DATAGRID,       //24
        GRAPHIC,                //25

        HARDWARE_SETTINGS,      //26
        PASS_FAIL_LOGIC,        //27

        DISPLAY_MATCHING_TOOL,      //28

        GAMUT_EDITOR,               //29
        METER_PROFILER,             //30
        ICC_CREATOR,                //31

        DISC_IR_EDITOR,             //32

        PREFERENCES,        //33
        LOGGING,            //34
        LICENSING,          //35
        CUSTOMERDATABASE,    //36
        SETTINGS,       	 //37
        /// <summary>
        /// EDITOR is the last member at 38, so appending after it leaves every existing value
        /// unchanged.
        /// </summary>
        EDITOR				//38
    }

}
