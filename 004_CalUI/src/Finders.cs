using System;
using System.Windows;
using System.Windows.Controls;
using Cal.CalIO;
using CalMAN_Workflow;
using UDP_Discovery;

namespace CalUI
{
    /// <summary>
    /// The context of the source settings shown by the source finder, on the open workflow if any.
    /// </summary>
    public class UI_SourceSettingsVM : ChildWindowBaseVM
    {
        public UI_SourceSettingsVM(CalAppContext mainAppContext) : base(mainAppContext, mainAppContext.CurrentWorkflow, null) { }
    }

    /// <summary>
    /// The context of the display settings shown by the display finder.
    /// </summary>
    public class UI_DisplaySettingsVM : ChildWindowBaseVM
    {
        public UI_DisplaySettingsVM(CalAppContext mainAppContext) : base(mainAppContext, mainAppContext.CurrentWorkflow, null) { }
    }

    /// <summary>
    /// A finder dialog: the settings control of one kind of hardware, and the device the caller
    /// asked for, chosen in the settings view model's list (connected with its argument once the
    /// dialog opens, for an automatic connect).
    /// </summary>
    public abstract class HardwareFinderWindow : Window, IDisposable
    {
        private readonly ChildWindowBaseVM settingsContext;

        public HardwareFinderWindow(string title, ChildWindowBaseVM settingsContext, FrameworkElement settingsControl)
        {
            this.settingsContext = settingsContext;
            Title = title;
            Width = 640;
            Height = 480;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (Application.Current != null && Application.Current.MainWindow != this)
                Owner = Application.Current.MainWindow;
            Content = settingsControl;
        }

        public int RequestedDeviceID { get; private set; } = -1;
        public string RequestedDeviceArg { get; private set; }

        /// <summary>
        /// Chooses the device in the settings view model's list, which connects it; okToRun is
        /// false when it did not connect, so the dialog has to run.
        /// </summary>
        public void PreSelectDevice(int deviceID, out bool okToRun)
        {
            RequestedDeviceID = deviceID;
            okToRun = Connect(deviceID, null);
        }

        protected void SetRequest(int deviceID, string deviceArg)
        {
            RequestedDeviceID = deviceID;
            RequestedDeviceArg = deviceArg;
            Loaded += (sender, e) => Connect(RequestedDeviceID, RequestedDeviceArg);
        }

        /// <summary>
        /// Connects the device through the settings control's view model (its DataContext).
        /// </summary>
        protected abstract bool Connect(int deviceID, string deviceArg);

        public virtual void Dispose()
        {
            if (IsVisible)
                Close();
            (settingsContext as IDisposable)?.Dispose();
        }
    }

    public class SourceFinder : HardwareFinderWindow
    {
        public SourceFinder(UI_SourceSettingsVM settingsVM) : base("Find Source", settingsVM, new SourceSettings(settingsVM)) { }

        protected override bool Connect(int deviceID, string deviceArg)
        {
            return ((SourceSettingsVM)((FrameworkElement)Content).DataContext).Connect(deviceID, deviceArg);
        }

        public void SetAutoConntect(int sourceID, string sourceArg)
        {
            SetRequest(sourceID, sourceArg);
        }
    }

    public class DisplayFinder : HardwareFinderWindow
    {
        public DisplayFinder(UI_DisplaySettingsVM settingsVM, bool showAllDisplays) : base("Find Display", settingsVM, new DisplaySettings(settingsVM))
        {
            ShowAllDisplays = showAllDisplays;
        }

        public bool ShowAllDisplays { get; private set; }

        protected override bool Connect(int deviceID, string deviceArg)
        {
            return ((DisplaySettingsVM)((FrameworkElement)Content).DataContext).Connect(deviceID, deviceArg);
        }

        public ConnectionMethod RequestedConnection { get; private set; }

        public void SetAutoConnect(int displayID, string displayArg)
        {
            SetRequest(displayID, displayArg);
        }

        public void SetAutoConnect(int displayID, ConnectionMethod connectType, string displayArg)
        {
            RequestedConnection = connectType;
            SetRequest(displayID, displayArg);
        }
    }

    /// <summary>
    /// Finds network clients by UDP survey; the client chosen is connected as the given source and
    /// display, at its address, through the application's action queue.
    /// </summary>
    public class ClientFinder : Window, IDisposable
    {
        private readonly UI_SourceSettingsVM sourceVM;
        private readonly UI_DisplaySettingsVM displayVM;
        private readonly int sourceID;
        private readonly int displayID;
        private readonly Surveyor surveyor;
        private readonly UDP_DiscoveryControl discovery = new UDP_DiscoveryControl();

        public ClientFinder(UI_SourceSettingsVM sourceVM, UI_DisplaySettingsVM displayVM, int sourceID, int displayID)
        {
            this.sourceVM = sourceVM;
            this.displayVM = displayVM;
            this.sourceID = sourceID;
            this.displayID = displayID;
            Title = "Find Client";
            Width = 400;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (Application.Current != null && Application.Current.MainWindow != this)
                Owner = Application.Current.MainWindow;
            surveyor = new Surveyor(StateObject.PortNum, StateObject.PortNum + 1);
            discovery.UDP_Surveyor = surveyor;
            Button connect = new Button() { Content = "Connect", IsDefault = true };
            connect.Click += Connect_Click;
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(connect, Dock.Bottom);
            panel.Children.Add(connect);
            panel.Children.Add(discovery);
            Content = panel;
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            if (!(discovery.HostSelectionListBox.SelectedItem is HostInfo))
                return;
            HostInfo host = (HostInfo)discovery.HostSelectionListBox.SelectedItem;
            CalAppContext context = sourceVM.TheAppContext;
            AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction(
                string.Format("APPLICATION_SHELL.FindSource({0}, {1})", sourceID, host.IpString), context, context.CurrentIOContext, null));
            AppActionQueue.Instance.EnqueueSyncCommand(new DecodedAppAction(
                string.Format("APPLICATION_SHELL.FindDisplay({0}, {1})", displayID, host.IpString), context, context.CurrentIOContext, null));
            Close();
        }

        public void Dispose()
        {
            if (IsVisible)
                Close();
            surveyor.Dispose();
            sourceVM.Dispose();
            displayVM.Dispose();
        }
    }
}
