using System.Collections.Generic;
using System.ComponentModel;
using Cal.CalIO;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The source settings panel: the supported pattern sources, connecting the one chosen and
    /// disconnecting the one the scope's hardware uses.
    /// </summary>
    public class SourceSettingsVM : HardwareVMBase
    {
        public SourceSettingsVM(ChildWindowBaseVM childWindowVM) : base(childWindowVM)
        {
            childWindowContext.TheContextManager.PropertyChanged += ContextManager_PropertyChanged;
        }

        private void ContextManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SourceResponse")
                OnPropertyChange("SelectedSource");
        }

        public CalAppContext MainAppContext
        {
            get { return childWindowContext.TheAppContext; }
        }

        public Dictionary<string, SourceDeviceInfo> SupportedSources
        {
            get { return childWindowContext.TheConfigurationManager.SupportedSources; }
        }

        /// <summary>
        /// The source the scope's hardware uses; choosing one connects it and makes it the scope's
        /// source (every context's in the Global scope).
        /// </summary>
        public SourceDeviceInfo SelectedSource
        {
            get
            {
                SourceHardwareResponse current = HardwareTarget.SourceResponse;
                return current == null ? null : current.Source.DeviceInfo;
            }
            set
            {
                if (value == null || value == SelectedSource)
                    return;
                SourceHardwareResponse response = childWindowContext.TheContextManager.AddSource(new SourceInitObject(value.Key, 0, value));
                if (response != null)
                {
                    if (contextscope == ContextScopes.Global)
                        childWindowContext.TheContextManager.SourceResponse = response;
                    else
                        HardwareTarget.SourceResponse = response;
                }
                OnPropertyChange("SelectedSource");
            }
        }

        public void DisconnectCurrent()
        {
            SourceHardwareResponse current = HardwareTarget.SourceResponse;
            if (current != null)
                childWindowContext.TheContextManager.RemoveSource(current);
            OnPropertyChange("SelectedSource");
        }

        protected override void HardwareTargetSwitch(IHardwareConsumer oldHardwareTarget, IHardwareConsumer newHardwareTarget)
        {
            base.HardwareTargetSwitch(oldHardwareTarget, newHardwareTarget);
            OnPropertyChange("SelectedSource");
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue && childWindowContext != null)
                childWindowContext.TheContextManager.PropertyChanged -= ContextManager_PropertyChanged;
            base.Dispose(disposing);
        }
    }
}
