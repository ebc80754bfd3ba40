/*
 * Drives calibration for machines whose built-in sensor can itself be calibrated against an
 * external meter. The argument to BeginCalibration decides the mode: the string "sensor" enables
 * sensor calibration and lid-event subscription, while anything else runs an ordinary calibration
 * that simply completes. In sensor mode, BeginWaitForCloseLidEvent selects the built-in meter and
 * starts a lid watcher; closing the lid starts the sensor run, and opening it during the run
 * cancels the stored IO context. Callers supply the external and internal readings through the two
 * setters, and a successful sensor run combines them into a new 3x5 matrix saved as IntSensor.ccfx
 * with source "USER".
 */
using hpdca.ux.Common;
using hpdca.ux.Events;
using WorkstationUI_Model;
using System;
using Cal.CalIO;
using hpdca.ux.Tune;
using XmlDB;
using LansaVex;
using System.Linq;
using System.IO;

namespace WorkstationUI_WPF
{
    public class CalibrationControllerBuildInMeterExt :
        CalibrationController,
        IHandleEvent<LaptopLidStateChanged>
    {
        /// <summary>
        /// True only when BeginCalibration received an argument whose ToString is "sensor"; it
        /// decides every sensor-only branch below.
        /// </summary>
        bool IsSensorCalibration;
        CloseLidStateChangeWatcher closeLidWatcher;
        /// <summary>
        /// Set by the caller through SetCalContextForCancelation and cancelled when the lid opens
        /// mid-run.
        /// </summary>
        CalContext ioContext;

        /// <summary>
        /// Both stay null until the matching setter runs, and are passed to Calculate3x5Matrix as
        /// they are.
        /// </summary>
        private double[] c6Data, amsData;

        public CalibrationControllerBuildInMeterExt(ICalibrationWindowViewModel viewmodel)
            : base(viewmodel)
        { }

        public override void Dispose()
        {
            if (closeLidWatcher != null)
            {
                if (closeLidWatcher.IsRunning)
                {
                    closeLidWatcher.StopMonitoring();
                }
                closeLidWatcher.Dispose();
            }
        }
        /// <summary>
        /// The default sizes are 60 values for the external meter and 100 for the internal one;
        /// they apply only when the result is not a double array.
        /// </summary>
        public void SetMeasurementResultFromExternalMeter(object result)
        {
            c6Data = CopyToSafeArray(60, result);
        }

        public void SetMeasurementResultFromInternalMeter(object result)
        {
            amsData = CopyToSafeArray(100, result);
        }

        public void SetCalContextForCancelation(CalContext context)
        {
            this.ioContext = context;
        }

        /// <summary>
        /// Does nothing outside sensor mode, or when the built-in meter cannot be selected or is
        /// not a built-in type. Otherwise it releases held meters first so selection starts from
        /// nothing held, turns on raw sensor data, and starts watching for the lid to close.
        /// </summary>
        public void BeginWaitForCloseLidEvent()
        { 
            if (IsSensorCalibration)
            {
                CloseLidViewModel?.ReleaseMeters();

                if (this.CloseLidViewModel?.SelectMeter(WorkstationUI_WPF.peltavan.Models.CalMeterCategory.BuildIn, true) == true)
                {
                    CalMeter meter = Meter;
                    if (meter != null && WorkstationUI_WPF.peltavan.Models.CalSupportedMeters.IsBuildInMeter(meter.MeterTypeID))
                    {
                        SetHpMeterRawDataFlag(meter);
                        this.closeLidWatcher = new CloseLidStateChangeWatcher(meter);
                        this.closeLidWatcher.WatchedState = LaptopLidState.Closed;
                        this.closeLidWatcher.StartMonitoring(() => CloseLidStateChangeWatcher.GetLidState(meter));
                        UpdateCalibrationProperties(CurrentStep: WizardSteps.Expert, IsCloseLidPromptShown: true);
                    }
                }
            }            
        }

        public void Handle(LaptopLidStateChanged message)
        {
            if (message.NewState == LaptopLidState.Closed)
            {
                TuneLibrary.Play(TuneTone.Begin);
                UpdateCalibrationProperties(CurrentStep: WizardSteps.Pattern, IsCloseLidPromptShown: false);
                CalMeter.MeterRead += CalMeter_OnMeterRead;
                EventAggregator.Instance.Publish(new SensorCalibrationEvent());
                // Switches the watcher to Open, so the next transition it watches for is the lid
                // being opened again.
                this.closeLidWatcher.WatchedState = LaptopLidState.Open;
            }

            if (message.NewState == LaptopLidState.Open)
            {
                TuneLibrary.Stop();
                CalMeter.MeterRead -= CalMeter_OnMeterRead;

                // If the lid opens during the run, the pending IO context is cancelled (when one
                // was supplied) and the wizard shows Interrupted.
                if (IsCalibrationInProgress)
                {
                    if (ioContext != null)
                    {
                        IOManager.Instance.Cancel(ioContext);
                    }
                    UpdateCalibrationProperties(CurrentStep: WizardSteps.Interrupted, IsCloseLidPromptShown: false);
                }

                closeLidWatcher?.StopMonitoring();

                this.Dispose();
                EventAggregator.Instance.Unsubscribe(this);
            }
        }

        protected override void OnPreCalibration()
        {       
            UpdateCalibrationProperties(CurrentStep: WizardSteps.Target, IsCloseLidPromptShown: false);
        }

        protected override void OnBeginCalibration(object arg)
        {
            // C6EDR is nullable here; the meter mode is set only when it has a value and the
            // close-lid view model exists.
            if (SystemBoardInfo.C6EDR != null && CloseLidViewModel != null)
            {
                CloseLidViewModel.SetMeterMode((int)SystemBoardInfo.C6EDR);
            }
            UpdateCalibrationProperties(IsCalibrationInProgress: true, IsCloseLidPromptShown: false);

            this.IsSensorCalibration = arg?.ToString() == "sensor" ? true : false;
            if (IsSensorCalibration)
            {
                EventAggregator.Instance.Subscribe(this);
            }
        }

        protected override void OnFinishCalibration()
        {
        }

        protected override void OnPostCalibration(ICalibrationResult result)
        {
            if (IsSensorCalibration)
            {
                PostCalibrationSensor(result);
            }
            else
            {
                UpdateCalibrationProperties(CurrentStep: WizardSteps.Completed, IsCalibrationInProgress: false, IsMeterScanningInProgress: false, IsCloseLidPromptShown: false);
            }

            // Meters are released on both paths once the outcome has been handled.
            CloseLidViewModel?.ReleaseMeters();            
        }

        protected override void OnCancelCalibration()
        {
            UpdateCalibrationProperties(IsCalibrationInProgress: false, IsCloseLidPromptShown: false);

            if (IsSensorCalibration)
            {
                CalMeter.MeterRead -= CalMeter_OnMeterRead;
                closeLidWatcher?.StopMonitoring();
                closeLidWatcher?.Dispose();
                EventAggregator.Instance.Unsubscribe(this);                
            }

            CloseLidViewModel?.ReleaseMeters();
        }

        /// <summary>
        /// A double[] input is copied into a new array of its own length, whatever
        /// arrayExpectedSize says. Any other input, including null, yields a zero-filled array of
        /// the expected size; for example, an external result that is not a double[] gives 60
        /// zeros.
        /// </summary>
        private double[] CopyToSafeArray( int arrayExpectedSize, object result)
        {
            double[] resultArray = result as double[];
            if(resultArray != null)
            {
                return resultArray.OfType<double>().ToArray();
            }
            return new double[arrayExpectedSize];
        }

        private void PostCalibrationSensor(ICalibrationResult result)
        {
            // If the lid is still closed, the result is applied: the matrix is rebuilt only on
            // success, and the step becomes SensorCalibrated or CalibrationError. If the lid is
            // open, the controller only tears down and leaves the step as Handle set it.
            if (CloseLidStateChangeWatcher.GetLidState(Meter) == LaptopLidState.Closed)
            {
                PlayCalibrationCompleteTune();
                if (result.Succeeded)
                {
                    UpdateCalibrationMatrix();
                }
                UpdateCalibrationProperties(CurrentStep: result.Succeeded ? WizardSteps.SensorCalibrated : WizardSteps.CalibrationError, IsCalibrationInProgress: false, IsCloseLidPromptShown: false);
            }
            else
            {
                CalMeter.MeterRead -= CalMeter_OnMeterRead;
                closeLidWatcher?.StopMonitoring();
                closeLidWatcher?.Dispose();
                EventAggregator.Instance.Unsubscribe(this);
            }
        }

        private void CalMeter_OnMeterRead(object sender, EventArgs e)
        {
            TuneLibrary.Play(TuneTone.Ding);
        }

        /// <summary>
        /// The meter fills the 15-value (3x5) matrix from the external and internal readings. A
        /// later SetHpMeterMatrix reads this file before falling back to the BIOS table.
        /// </summary>
        private void UpdateCalibrationMatrix()
        {
            CalMeter meter = Meter;

            if (meter != null && WorkstationUI_WPF.peltavan.Models.CalSupportedMeters.IsBuildInMeter(meter.MeterTypeID))
            {
                double[] matrix = new double[15];
                meter.Calculate3x5Matrix(c6Data, amsData, ref matrix);
                string path = Path.Combine(Platform.LoaderPaths.DataFolderPath, "IntSensor.ccfx");
                SaveHpCalibrationMatrix(path, matrix, "USER");
            }
        }
    }
}
