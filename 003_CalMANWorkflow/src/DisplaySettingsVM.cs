using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cal.CalIO;
using Valmenex.LorneBex;

namespace CalMAN_Workflow
{
    /// <summary>
    /// The display settings panel: the supported displays with their memories, connecting the one
    /// chosen, re-initialising and disconnecting the scope's display.
    /// </summary>
    public class DisplaySettingsVM : HardwareVMBase
    {
        public DisplaySettingsVM(ChildWindowBaseVM childWindowVM) : base(childWindowVM)
        {
            SupportedDisplays = childWindowContext.TheConfigurationManager.SupportedDisplays.Values.Select(info => new DisplayDeviceChoice(info)).ToList();
        }

        public CalAppContext CurrentAppContext
        {
            get { return childWindowContext.TheAppContext; }
        }

        public List<DisplayDeviceChoice> SupportedDisplays { get; private set; }

        /// <summary>
        /// The display chosen; choosing one connects it and makes it the scope's display (every
        /// context's in the Global scope).
        /// </summary>
        private DisplayDeviceChoice _SelectedDeviceInfo;
        public DisplayDeviceChoice SelectedDeviceInfo
        {
            get { return _SelectedDeviceInfo; }
            set
            {
                if (_SelectedDeviceInfo != value)
                {
                    _SelectedDeviceInfo = value;
                    if (value != null)
                        Connect(value.Info, null);
                    OnPropertyChange("SelectedDeviceInfo");
                }
            }
        }

        /// <summary>
        /// Chooses the listed display of that ID and connects it; false when none is listed or it
        /// does not connect.
        /// </summary>
        public bool Connect(int displayID, string displayArg)
        {
            DisplayDeviceChoice choice = SupportedDisplays.FirstOrDefault(display => display.Info.Value == displayID);
            if (choice == null)
                return false;
            _SelectedDeviceInfo = choice;
            OnPropertyChange("SelectedDeviceInfo");
            return Connect(choice.Info, displayArg);
        }

        /// <summary>
        /// A serial display takes the argument as its port, another as its address.
        /// </summary>
        private bool Connect(DisplayDeviceInfo info, string displayArg)
        {
            DisplayInitObject init = new DisplayInitObject(info.Key, 0, info);
            if (!string.IsNullOrEmpty(displayArg))
            {
                if (init.COMM)
                    init.CommPort = int.Parse(displayArg);
                else
                    init.IP = displayArg;
            }
            DisplayHardwareResponse response = childWindowContext.TheContextManager.AddDisplay(init);
            SetCurrent(response);
            return response != null && response.Status == HardwareConnectionStatus.ConnectedOK;
        }

        /// <summary>
        /// Connects the scope's display again from what it was connected with.
        /// </summary>
        public void ReInitDisplay()
        {
            DisplayHardwareResponse current = HardwareTarget.DisplayResponse;
            if (current == null)
                return;
            DisplayInitObject init = current.Display.InitedFrom;
            childWindowContext.TheContextManager.RemoveDisplay(current);
            SetCurrent(childWindowContext.TheContextManager.AddDisplay(init));
        }

        public void DisconnectCurrent()
        {
            DisplayHardwareResponse current = HardwareTarget.DisplayResponse;
            if (current != null)
                childWindowContext.TheContextManager.RemoveDisplay(current);
        }

        private void SetCurrent(DisplayHardwareResponse response)
        {
            if (response == null)
                return;
            if (contextscope == ContextScopes.Global)
                childWindowContext.TheContextManager.DisplayResponse = response;
            else
                HardwareTarget.DisplayResponse = response;
        }
    }

    /// <summary>
    /// A supported display as the settings panel offers it, with the memories it lists.
    /// </summary>
    public class DisplayDeviceChoice : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public DisplayDeviceChoice(DisplayDeviceInfo info)
        {
            Info = info;
            UpdateMemoriesAvailable();
        }

        public DisplayDeviceInfo Info { get; private set; }

        public string Name
        {
            get { return Info.Manufacture + " " + Info.Model; }
        }

        public MemorySetting[] MemoriesAvailable { get; private set; }

        /// <summary>
        /// Reads the memories the display's entry lists.
        /// </summary>
        public void UpdateMemoriesAvailable()
        {
            MemoriesAvailable = Info.Memories ?? new MemorySetting[0];
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("MemoriesAvailable"));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
