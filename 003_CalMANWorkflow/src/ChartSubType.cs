using System.Windows;
using System.Windows.Forms;

namespace CalMAN_Workflow
{
    public enum ChartSubType
    {
        /*
            These Names Must reflect the order of LookupTables/dE_EquationsValues.xaml
         */

         NOSUBTYPE = 0,
 
         /// <summary>
         /// Values are explicit and contiguous from 0 to 46, and NOSUBTYPE is the default. DE1976
         /// through DELTAH take 1–9, and UV through RGB_ADJUST take 25–32. Add new members after
         /// LOGGING rather than inserting them.
         /// </summary>
         DE1976             = 1,
         DE1976_LAB         = 2,
         DE1994             = 3,
         DE2000             = 4,
         DEUV               = 5,
         MAX                = 6,
         DELTAL             = 7,
         DELTAC             = 8,
         DELTAH             = 9,   

         METERSETTINGS      = 10,
         DARKCAL            = 11,
         SOURCESETTINGS     = 12,
         DISPLAYSETTINGS    = 13,

         LUMINANCE	        = 14,
         POINT		        = 15,
         ABSOLUTE_POINT	    = 16,      

         GammChart_PQ	    = 17,
         PQ_Diff		    = 18,
         JND			    = 19,
         DE_JND             = 20,
         D_GSDF			    = 21,
         JND_DDL            = 22,
         BRIGHTNESS		    = 23,
         CONTRAST		    = 24,

         UV				    = 25,
         XY				    = 26,
         AB				    = 27,
         LUV				= 28,
         XYZ				= 29,
         RGB_Linear			= 30,
         RGB_Stimulus		= 31,
         RGB_ADJUST         = 32,

         DISPLAYCONTROLS    = 33,
         CMS		        = 34,
         CUBE_LUT	        = 35,
         PROFILE_EDITOR     = 36,
         COLOR_EDITOR       = 37,
         REMOTE_EDITOR      = 38,
         ICC_Creator        = 39,

         OPTIONSETTINGS     = 40,
         MISCELLANEOUS      = 41,
         PREFERENCES        = 42,
         LICENSE            = 43,
         LOGGING            = 44,
         Workflow           = 45,
         Undefined          = 46,
         DE1994_L           = 47,
         Controls_7Pt_Gamma    = 48,
         Controls_7Pt_CoGamut  = 49,
         Controls_15Pt_Gamma   = 50,
         Controls_15Pt_CoGamut = 51,
    };

}
