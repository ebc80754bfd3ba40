using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
                Connect(value, null);
            }
        }

        /// <summary>
        /// Connects the listed source of that ID as choosing it does; false when none is listed or
        /// it does not connect.
        /// </summary>
        public bool Connect(int sourceID, string sourceArg)
        {
            SourceDeviceInfo info = SupportedSources.Values.FirstOrDefault(source => source.Value == sourceID);
            return info != null && Connect(info, sourceArg);
        }

        /// <summary>
        /// A serial source takes the argument as its port, another as its address.
        /// </summary>
        private bool Connect(SourceDeviceInfo info, string sourceArg)
        {
            SourceInitObject init = new SourceInitObject(info.Key, 0, info);
            if (!string.IsNullOrEmpty(sourceArg))
            {
                if (init.COMM)
                    init.CommPort = int.Parse(sourceArg);
                else
                    init.IP = sourceArg;
            }
            SourceHardwareResponse response = childWindowContext.TheContextManager.AddSource(init);
            if (response != null)
            {
                if (contextscope == ContextScopes.Global)
                    childWindowContext.TheContextManager.SourceResponse = response;
                else
                    HardwareTarget.SourceResponse = response;
            }
            OnPropertyChange("SelectedSource");
            return response != null;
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
