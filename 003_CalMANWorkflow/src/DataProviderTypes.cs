namespace CalMAN_Workflow
{
    //Sender-Receiver Relationship
    //Provider
    public enum DataProviderTypes
    {
        //RunTypes
        GS = 0,
        /// <summary>
        /// These count upward from GS at 0: GAMUT is 1, Uniformity 6, History 7 and
        /// HARDWARE_CONNECTIONS 8.
        /// </summary>
        GAMUT,
        GamutLuminanceRamps,
        GamutSaturationRamps,
        Cube,
		ColorChecker,
        Uniformity,

        //Meter condition states for swithing between live data and saved data
        History,

        //Dataset
        HARDWARE_CONNECTIONS,

        ///All Data List
        METER,
        SOURCE,
        DISPLAY,
        OPTION,
        APP_PREFRENCES,
        COMPANY,
        CALIBRATOR,
        CUSTOMER,
        CLIENT_LOCATION,
        WORKSTATION,
        RECORD_DISPLAY,
        CalibrationRecord,
        LICENSING,
        DATETIME,
        USER
    }
}
