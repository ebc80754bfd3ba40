using System;
using System.ComponentModel;
using System.Diagnostics;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The meter settings panel: the connected meters, the one the scope's hardware uses, and
    /// removing it. In the Global scope the choice goes to every context.
    /// </summary>
    public class MeterSettingsVM : HardwareVMBase
    {
        public MeterSettingsVM(ChildWindowBaseVM childWindowVM) : base(childWindowVM)
        {
            childWindowContext.TheContextManager.PropertyChanged += ContextManager_PropertyChanged;
        }

        private void ContextManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectedMeterResponses" || e.PropertyName == "MeterResponse")
            {
                OnPropertyChange("ConnectedMeters");
                OnPropertyChange("SelectedMeter");
            }
        }

        public MeterHardwareResponse[] ConnectedMeters
        {
            get { return childWindowContext.TheContextManager.ConnectedMeterResponses; }
        }

        public MeterHardwareResponse SelectedMeter
        {
            get { return HardwareTarget.MeterResponse; }
            set
            {
                if (contextscope == ContextScopes.Global)
                    childWindowContext.TheContextManager.MeterResponse = value;
                else
                    HardwareTarget.MeterResponse = value;
                OnPropertyChange("SelectedMeter");
            }
        }

        /// <summary>
        /// Disconnects the meter the scope's hardware uses; the next connected meter takes its place.
        /// </summary>
        public void RemoverCurrentMeter()
        {
            MeterHardwareResponse current = HardwareTarget.MeterResponse;
            if (current != null)
                childWindowContext.TheContextManager.RemoveMeter(current);
        }

        /// <summary>
        /// Opens the place the meter's calibration tables are downloaded from, as its meter list
        /// names it; a meter that names none has nothing to open.
        /// </summary>
        public void SearchForCalTable()
        {
            MeterHardwareResponse current = HardwareTarget.MeterResponse;
            string tables = current == null ? null : current.Meter.InitedFrom.MeterDeviceInfo.DownloadableCalibrationTables;
            if (!string.IsNullOrWhiteSpace(tables))
                Process.Start(tables);
        }

        protected override void HardwareTargetSwitch(IHardwareConsumer oldHardwareTarget, IHardwareConsumer newHardwareTarget)
        {
            base.HardwareTargetSwitch(oldHardwareTarget, newHardwareTarget);
            OnPropertyChange("SelectedMeter");
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue && childWindowContext != null)
                childWindowContext.TheContextManager.PropertyChanged -= ContextManager_PropertyChanged;
            base.Dispose(disposing);
        }
    }
}
