using Cal.CalDB;

namespace CalMAN_Workflow
{
    /// <summary>
    /// Makes the report's own copy of a calibration session (identity, location, workstation and
    /// display as report sources), from the active session, from saved session XML, or from the
    /// company/calibrator/customer records of older reports.
    /// </summary>
    public static class CalibrationSession_ReportSource
    {
        public static TemporaryCalibration CopyToReportSourceTemp(TemporaryCalibration session)
        {
            TemporaryCalibration copy = new TemporaryCalibration();
            if (session == null)
            {
                copy.Identity = new Identity_ReportSource(new Identity_XML());
                return copy;
            }
            copy.Name = session.Name;
            copy.Identity = (session.Identity != null) ? new Identity_ReportSource(session.Identity) : new Identity_ReportSource(new Identity_XML());
            copy.Calibrator = session.Calibrator;
            copy.Client = session.Client;
            copy.Location = (session.Location != null) ? new Address_ReportSource(session.Location) : null;
            copy.Workstation = (session.Workstation != null) ? new Workstation_ReportSource(session.Workstation) : null;
            copy.Display = (session.Display != null) ? new Display_ReportSource(session.Display) : null;
            return copy;
        }

        public static TemporaryCalibration CopyToReportSourceTemp(Calibration_XML savedSession)
        {
            TemporaryCalibration copy = new TemporaryCalibration();
            copy.Name = savedSession.Name;
            copy.Identity = new Identity_ReportSource(savedSession.Identity ?? new Identity_XML());
            copy.Workstation = (savedSession.Workstation != null) ? new Workstation_ReportSource(savedSession.Workstation) : null;
            copy.Display = (savedSession.Display != null) ? new Display_ReportSource(savedSession.Display) : null;
            return copy;
        }

        /// <summary>
        /// Older reports kept the company, calibrator and customer apart; each one present replaces
        /// the matching part of the active session's copy.
        /// </summary>
        public static TemporaryCalibration GetFromOldData(XML_CompanyInfo companyData, XML_CalibratorInfo calibratorData, ReportCustomerInfo customerData, TemporaryCalibration activeSession)
        {
            TemporaryCalibration copy = CopyToReportSourceTemp(activeSession);
            if (companyData != null)
            {
                copy.Identity = new Identity_ReportSource(companyData);
            }
            if (calibratorData != null)
            {
                copy.Calibrator = calibratorData;
            }
            if (customerData != null)
            {
                copy.Client = customerData;
            }
            return copy;
        }
    }
}
