/*
 * Shared base for the calibration wizard controllers. The public PreCalibration, BeginCalibration,
 * FinishCalibration, PostCalibration and CancelCalibration methods forward to abstract hooks that
 * each meter-specific subclass fills in, and every step writes wizard state through the one view
 * model passed to the constructor. Protected helpers give subclasses the platform, context
 * manager, current meter and close-lid view model, and let them update several view-model flags at
 * once and play the completion tune. They also load or store the built-in sensor's 3x5 correction
 * matrix in IntSensor.ccfx under the data folder, falling back to the BIOS OEM table when that
 * file is missing, unreadable or invalid.
 */
using Cal.CalIO;
using hpdca.ux.Common;
using hpdca.ux.Events;
using hpdca.ux.Extensions;
using hpdca.ux.Tune;
using System;
using System.IO;
using WorkstationUI_Model;
using XmlDB;
using LansaVex;
using System.Management;
namespace WorkstationUI_WPF
{
    public abstract class CalibrationController : ICalibrationController, IDisposable
    {
        readonly ICalibrationWindowViewModel viewmodel;

        public abstract void Dispose();
        protected abstract void OnPreCalibration();
        protected abstract void OnBeginCalibration(object arg);
        protected abstract void OnCancelCalibration();
        protected abstract void OnFinishCalibration();
        protected abstract void OnPostCalibration(ICalibrationResult result);

        public CalibrationController(ICalibrationWindowViewModel viewmodel)
        {
            this.viewmodel = viewmodel;
        }

        public void PreCalibration()
        {
            OnPreCalibration();
        }

        public void BeginCalibration(object arg)
        {
            // The step is set to Pattern before the hook runs, so a subclass hook may overwrite
            // it, and a hook that leaves the step alone keeps Pattern.
            viewmodel.CurrentStep = WizardSteps.Pattern;
            OnBeginCalibration(arg);
        }

        public void FinishCalibration()
        {
            OnFinishCalibration();
        }

        public void PostCalibration(ICalibrationResult result)
        {
            OnPostCalibration(result);
        }

        public void CancelCalibration()
        {
            OnCancelCalibration();
        }

        protected ContextManager ContextManager
        {
            get { return viewmodel.Platform.CalContextManager; }
        }

        protected WorkstationMainContext Platform
        {
            get { return viewmodel.Platform; }
        }

        protected CalMeter Meter {
            // Null when the context manager has no meter response, so callers check the result
            // before use.
            get { return viewmodel.Platform.CalContextManager.MeterResponse?.Meter; } }

        protected ICloseLidViewModel CloseLidViewModel
        {
            get { return viewmodel.CloseLidViewModel; }
        }

        protected bool IsCalibrationInProgress
        {
            get { return viewmodel.IsCalibrationInProgress; }
        }

        /// <summary>
        /// Each argument left null leaves its view-model property untouched, so callers name only
        /// what changes; for example, passing only IsCloseLidPromptShown: true changes nothing
        /// else.
        /// </summary>
        protected void UpdateCalibrationProperties(
            WizardSteps? CurrentStep = null,
            bool? IsMeterScanningInProgress = null,
            bool? IsCalibrationInProgress = null,
            bool? IsCloseLidPromptShown = null)
        {
            if (CurrentStep != null)
            {
                viewmodel.CurrentStep = CurrentStep.Value;
            }

            if (IsMeterScanningInProgress != null)
            {
                viewmodel.IsMeterScanningInProgress = IsMeterScanningInProgress.Value;
            }

            if (IsCalibrationInProgress != null)
            {
                viewmodel.IsCalibrationInProgress = IsCalibrationInProgress.Value;
            }

            if (IsCloseLidPromptShown != null)
            {
                viewmodel.IsCloseLidPromptShown = IsCloseLidPromptShown.Value;
            }
        }

        protected void PlayCalibrationCompleteTune()
        {
            // Stops any tune already playing, then starts the looping completion tune after a 300
            // ms delay.
            if (TuneLibrary.IsPlaying)
            {
                TuneLibrary.Stop();
            }
            ActionExtentions.DelayExecute(
                () => TuneLibrary.PlayContinuously(TuneTone.Vox, 5),
                TimeSpan.FromMilliseconds(300));
        }

        protected void SetHpMeterRawDataFlag(CalMeter meter)
        {
            if (meter != null)
            {
                meter.SetAMSRawDataFlag(true);
            }
        }

        /// <summary>
        /// A readable, valid IntSensor.ccfx wins. Otherwise the BIOS OEM table's 3x5 matrix is used
        /// and written to that file with source "BIOS", so later runs find it there. If neither
        /// source yields data, the meter receives the empty array.
        /// </summary>
        protected void SetHpMeterMatrix(CalMeter meter)
        {
            if (meter != null)
            {
                double[] matrix = new double[0];
                string path = Path.Combine(Platform.LoaderPaths.DataFolderPath, "IntSensor.ccfx");
                bool isValid = false;

                if (File.Exists(path) && TryReadHpCalibrationMatrix(path, out XML_AmsSensor sensordata))
                {
                    matrix = sensordata.MatrixData;
                    isValid = sensordata.IsValid;
                }

                if (!isValid)
                {                    
                    OEM_Table OEMdata = DCD_BIOS_IO.GetOEM_Table();
                    if (OEMdata != null && OEMdata.DCD_Data != null)
                    {
                        matrix = OEMdata.DCD_Data.GetMatrix3x5();
                        SaveHpCalibrationMatrix(path, matrix, "BIOS");
                    }
                }

                meter.SetCalibrationMatrix3x5Data(matrix);
            }
        }


        /// <summary>
        /// Deletes any existing file before writing, so the file holds only the new matrix and its
        /// source label.
        /// </summary>
        protected void SaveHpCalibrationMatrix(string path, double[] matrix, string source)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            XML_AmsSensor sensordata = new XML_AmsSensor();
            sensordata.Write(path, matrix, source);
        }

        /// <summary>
        /// Any exception from Read is swallowed and reported as false; sensordata is still a fresh
        /// instance in that case.
        /// </summary>
        private bool TryReadHpCalibrationMatrix(string path, out XML_AmsSensor sensordata)
        {
            sensordata = new XML_AmsSensor();
            try
            {
                sensordata.Read(path);
                return true;
            }
            catch
            {}
            return false;
        }
    }
}
