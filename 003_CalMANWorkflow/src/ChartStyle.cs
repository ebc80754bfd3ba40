using System.Windows;
using System.Windows.Forms;
namespace CalMAN_Workflow
{
    public enum ChartStyle
    {  
        /// <summary>
        /// Numbering is implicit from LINE at 0. Inserting a style shifts BULLSEYE, LOG, CCT and
        /// every later value.
        /// </summary>
        LINE=0,              
	    BAR,			
	    COLUMN,		

	    SCATTER,		

	    HISTOGRAM,

	    BULLSEYE,		//bullseye chart type is only for cie charts

	    LOG,			//log chart type is only for spectrum charts(Log Chart_ is more easily understood as the opposite, a semilog chart.  Please keep this name.)
	    CCT,			//cct chart type is only for spectrum charts
	    LINE_XYZ,
        LINE_FILL,
        AREA,
        INTERACTIVE_LINE
    }
}
