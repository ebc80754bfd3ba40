/*
 * Drives calibration with the laptop's built-in meter, where closing and opening the lid starts
 * and ends the measurement. Pre-calibration subscribes to lid events, shows the close-lid prompt,
 * loads the sensor matrix and starts a watcher for the Closed state. When Handle sees the lid
 * close, it marks calibration in progress, hooks the static MeterRead event for a ding per reading
 * and publishes BeginCalibrationEvent. Opening the lid, cancelling, or finishing with the lid
 * already open all tear down the same way: stop the tune, unhook MeterRead, stop and dispose the
 * watcher, and unsubscribe from the aggregator.
 */
using System;

using Cal.CalIO;
using WorkstationUI_Model;
using hpdca.ux.Common;
using hpdca.ux.Events;
using hpdca.ux.Tune;

namespace WorkstationUI_WPF
{
    public class CalibrationControllerBuildInMeter :
        CalibrationController, IHandleEvent<LaptopLidStateChanged>
    {
        CloseLidStateChangeWatcher closeLidWatcher;

        public CalibrationControllerBuildInMeter(ICalibrationWindowViewModel viewmodel)
            : base(viewmodel)
        { }

        /// <summary>
        /// Nulls the field after disposing, so a repeated Dispose call does nothing further.
        /// </summary>
        public override void Dispose()
        {
            if (closeLidWatcher != null)
            {
                closeLidWatcher.Dispose();
            }
            this.closeLidWatcher = null;
        }

        public void Handle(LaptopLidStateChanged message)
        {
            if (message.NewState == LaptopLidState.Closed)
            {
                UpdateCalibrationProperties(CurrentStep: WizardSteps.Pattern, IsCalibrationInProgress: true, IsCloseLidPromptShown: false);
                // MeterRead is static, so the handler is unhooked on every exit path; while hooked
                // it holds a reference to this controller and plays a ding per reading.
                CalMeter.MeterRead += CalMeter_OnMeterRead;
                EventAggregator.Instance.Publish(new BeginCalibrationEvent());
            }

            if (message.NewState == LaptopLidState.Open)
            {
                TuneLibrary.Stop();
                CalMeter.MeterRead -= CalMeter_OnMeterRead;
                // If the lid opens mid-run, the platform calibration is aborted and the wizard
                // shows Interrupted. If it opens after OnPostCalibration cleared the flag, the
                // wizard shows Completed.
                if (IsCalibrationInProgress)
                {
                    Platform.AbortCurrentCalibaration();
                    UpdateCalibrationProperties(CurrentStep: WizardSteps.Interrupted, IsCalibrationInProgress: false, IsCloseLidPromptShown: false);
                }
                else
                {
                    UpdateCalibrationProperties(CurrentStep: WizardSteps.Completed, IsCalibrationInProgress: false, IsCloseLidPromptShown: false);
                }
                
                closeLidWatcher?.StopMonitoring();

                Dispose();
                EventAggregator.Instance.Unsubscribe(this);
            }
        }

        protected override void OnPreCalibration()
        {
            EventAggregator.Instance.Subscribe(this);
            UpdateCalibrationProperties(IsCloseLidPromptShown: true);

            CalMeter meter = Meter;
            if (meter != null)
            {
                SetHpMeterMatrix(meter);
                this.closeLidWatcher = new CloseLidStateChangeWatcher(meter);
                this.closeLidWatcher.WatchedState = LaptopLidState.Closed;
                this.closeLidWatcher.StartMonitoring(() => CloseLidStateChangeWatcher.GetLidState(meter));
            }
            else
            {
                throw new System.InvalidOperationException("invalid meter");
            }
        }

        protected override void OnBeginCalibration(object arg)
        {
            UpdateCalibrationProperties(CurrentStep: WizardSteps.Pattern, IsCalibrationInProgress: true, IsCloseLidPromptShown: false);
            TuneLibrary.Play(TuneTone.Begin);

            if (this.closeLidWatcher == null)
            {
                throw new System.InvalidOperationException("invalid open/close laptop lid observer.");
            }

            // Switches the watcher to the Open state, whose event Handle treats as the end of the
            // session.
            this.closeLidWatcher.WatchedState = LaptopLidState.Open;
        }

        protected override void OnFinishCalibration()
        {
        }

        protected override void OnPostCalibration(ICalibrationResult result)
        {
            if (Meter == null)
            {
                throw new System.InvalidOperationException("invalid meter");
            }

            // If the lid is still closed, the completion tune plays and the watcher waits for the
            // user to open the lid, which then runs the Open branch of Handle with calibration no
            // longer in progress. If the lid is already open, teardown happens immediately.
            if (CloseLidStateChangeWatcher.GetLidState(Meter) == LaptopLidState.Closed)
            {
                PlayCalibrationCompleteTune();

                if (this.closeLidWatcher == null)
                {
                    throw new System.InvalidOperationException("invalid open/close laptop lid observer.");
                }

                this.closeLidWatcher.WatchedState = LaptopLidState.Open;
                UpdateCalibrationProperties(CurrentStep: WizardSteps.Completed, IsCalibrationInProgress: false, IsCloseLidPromptShown: false);
            }
            else
            {
                TuneLibrary.Stop();
                CalMeter.MeterRead -= CalMeter_OnMeterRead;
                this.closeLidWatcher?.StopMonitoring();
                this.Dispose();
                EventAggregator.Instance.Unsubscribe(this);
            }
        }

        protected override void OnCancelCalibration()
        {
            UpdateCalibrationProperties(IsCalibrationInProgress: false, IsCloseLidPromptShown: false);
            CalMeter.MeterRead -= CalMeter_OnMeterRead;
            this.closeLidWatcher?.StopMonitoring();

            this.Dispose();
            EventAggregator.Instance.Unsubscribe(this);
        }

        private void CalMeter_OnMeterRead(object sender, EventArgs e)
        {
            TuneLibrary.Play(TuneTone.Ding);
        }
    }
}
