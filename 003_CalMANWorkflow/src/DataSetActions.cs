using System;
using System.Windows.Forms;
using Cal.CalIO;


namespace CalMAN_Workflow
{
	/// <summary>
	/// ShortCut Enumeration: Distinguish Action Types. To seperate string command into component parts. Not enforced currently. 
	/// Designed to check requests coming in based on commands. 
	/// </summary>
	public enum DataSetActions
	{
		/// <summary>
		/// NOACTION is 0 and the default. The members after it take 1 to 6 in order, so inserting
		/// one shifts the rest.
		/// </summary>
		NOACTION = 0,
        EXPORT,
        EXPORT_ECDIS_MAP,
        EXPORT_DRAPER_DATA,

		SetCubeRamp,

		SetRunType,
		Clear
    }
}
