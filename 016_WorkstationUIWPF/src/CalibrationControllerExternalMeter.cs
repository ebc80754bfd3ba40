/*
 * Drives calibration with an external meter. Pre-calibration shows the FindMeter step and scans
 * for meters on a background task, beginning moves to Pattern, and cancelling returns to Expert.
 * Finishing shows Completed and removes every non-simulated connected meter from the context
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Cal.CalIO;

namespace WorkstationUI_WPF
{
    public class CalibrationControllerExternalMeter : CalibrationController
    {
        bool isMeterModeRequired = false;
        public CalibrationControllerExternalMeter(ICalibrationWindowViewModel viewmodel)
            : base(viewmodel)
        { }

        public override void Dispose()
        {
        }

        protected override void OnPreCalibration()
        {
            UpdateCalibrationProperties(CurrentStep: WizardSteps.FindMeter);
            ScanMeters();
        }

        protected override void OnBeginCalibration(object arg)
        {
            UpdateCalibrationProperties(CurrentStep: WizardSteps.Pattern, IsMeterScanningInProgress: false, IsCalibrationInProgress: true, IsCloseLidPromptShown: false);
        }

        protected override void OnFinishCalibration()
        {
        }

        protected override void OnPostCalibration(ICalibrationResult result)
        {
            UpdateCalibrationProperties(CurrentStep: WizardSteps.Completed, IsCalibrationInProgress: false, IsMeterScanningInProgress: false, IsCloseLidPromptShown: false);
            CleanOutMeters(ContextManager);
        }

        protected override void OnCancelCalibration()
        {
            UpdateCalibrationProperties(CurrentStep: WizardSteps.Expert, IsMeterScanningInProgress: false, IsCalibrationInProgress: false, IsCloseLidPromptShown: false);
        }

        /// <summary>
        /// Because this method is async void, PreCalibration returns before the scan ends; the flag
        /// from CheckMeter is stored when the task completes.
        /// </summary>
        private async void ScanMeters()
        {           
            this.isMeterModeRequired = await ScanMetersTask();
        }

        private async Task<bool> ScanMetersTask()
        {
            // The scanning flag is raised and cleared inside the task, around the blocking
            // CheckMeter call.
            bool isMeterModeRequired = await Task<bool>.Factory.StartNew(
                ()=>
                {
                    UpdateCalibrationProperties(IsMeterScanningInProgress: true);
                    bool result;
                    Platform.CheckMeter(out result);
                    UpdateCalibrationProperties(IsMeterScanningInProgress: false);
                    return result;
                }); 

            return isMeterModeRequired;
        }        

        private void CleanOutMeters(ContextManager CalContextManager)
        {
            // Iterates over a copy so that RemoveMeter can change ConnectedMeterResponses during
            // the loop; simulated meters are kept.
            foreach (MeterHardwareResponse meter in new List<MeterHardwareResponse>(CalContextManager.ConnectedMeterResponses))
            {
                if (!meter.IsSimulated)
                {
                    CalContextManager.RemoveMeter(meter);
                }
            }
        }
    }
}
