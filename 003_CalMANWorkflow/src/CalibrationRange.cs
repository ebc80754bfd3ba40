using System;

using Cal.CalIO;
using CalBinding;



namespace CalMAN_Workflow
{
    /// <summary>
    /// Calibration Range Type Options
    /// Note: requires values run 0 to 2.  NO SKIPPING OR CHANGING
    /// </summary>
    public enum CalibrationRange
    {
        /// <summary>
        /// FullRange is also the value of an unset field.
        /// </summary>
        FullRange = 0,
        SMPTE = 1,
        SMPTE_Plus = 2
    };

}
