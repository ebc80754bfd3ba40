/*
 * Hosts the notification-area icon and its context menu, turning menu clicks into dialogs,
 * calibration sessions and view-model actions. The constructor binds the view model, creates one
 * calibration wizard window that is kept for the window's lifetime, loads the tray icon and
 * subscribes to monitor-list and power-mode changes. The About and preset-info dialogs are created
 * fresh on each request, but an already visible one is only activated, so at most one of each is
 * open. A native message hook added once the window handle exists watches monitor power-on
 * broadcasts and, when a video controller matches a name test, resets the monitors and reapplies
 * their lookup tables. When a monitor-list change leaves no built-in monitor, open dialogs and the
 * wizard are closed and any running calibration is aborted.
 */
using CalAppPlatform;
using ClientPlatform;
using hpdca.ux.Common;
using hpdca.ux.Extensions;
using H.NotifyIcon;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using WorkstationUI_Model;
using WorkstationUI_WPF.peltavan.Events;
using WUIM;
using WUIM.Models;
namespace WorkstationUI_WPF
{
    public partial class TrayWindow : System.Windows.Window, System.Windows.Forms.IWin32Window
    {
        readonly TrayWindowVM trayVM;

        public TrayWindow(TrayWindowVM trayVM)
        {
            InitializeComponent();
            this.trayVM = trayVM;
            DataContext = trayVM;
            // Created once here and reused by every calibration request; its view model is also
            // the object handed to the factory-calibration restore.
            wizardWindow = new CalibrateWizardWindow(this, new CalibrateWizardWindowVM( trayVM.Platform));
            try
            {
                // Failing to load the icon is only logged, so the window still comes up, just
                // without a custom tray image.
                System.IO.Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/WUI;component/Images/RalteRenLogo.ico")).Stream;
                AppTrayIcon.Icon = new System.Drawing.Icon(iconStream);
            }
            catch (Exception ex)
            {
                AppLogger.WriteExceptionMessage(ex);
            }
            CalIOPrompt.MainWindow = this;
            // Keeps the menu in step with connected monitors; the handler moves the work onto the
            // UI dispatcher.
            trayVM.Platform.WSC_BootStrapper.MonitorObserver.AvailableMonitorsChanged += MonitorObserver_AvailableMonitorsChanged;
            SystemEvents.PowerModeChanged += OnPowerChange;
        }

        protected void OnSourceInitialized(object sender, EventArgs e)
        {
            // Runs only after the window has a native handle, which the hook and the
            // power-management object both need.
            HwndSource _hwndSource = (HwndSource)HwndSource.FromVisual(this);
             _hwndSource.AddHook(WndProc);
            MonitorPowerManager = new MonitorPowerManagement(ref _hwndSource);
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Subscribing here, before the handle is created, makes sure the hook setup runs when
            // SourceInitialized fires.
            SourceInitialized += new EventHandler(OnSourceInitialized);
            base.OnInitialized(e);
        }

        /// <summary>
        /// Exposes the native handle so WinForms APIs can use this WPF window as an owner.
        /// </summary>
        public IntPtr Handle => new WindowInteropHelper(this).Handle;

        bool IsPresetInfoWindowOpen
        {
            get
            {
                return presetInfoView != null && presetInfoView.IsVisible;
            }
        }
        PresetInfoView presetInfoView;

        bool IsAboutWindowOpen
        {
            get
            {
                return aboutWindow != null && aboutWindow.IsVisible;
            }
        }
        AboutWindow aboutWindow;

        /// <summary>
        /// Cleared by a child window (TelsalorAboutWindow) when it closes.
        /// </summary>
        public bool HasChildOpen { get; set; }

        readonly CalibrateWizardWindow wizardWindow;
        MonitorPowerManagement MonitorPowerManager;


        #region Event Handlers

        /// <summary>
        /// Closes every dialog and the wizard and aborts calibration, so nothing stays open for a
        /// monitor that is gone.
        /// </summary>
        void UpdateOnNoCalibratableMonitorsFound()
        {
            presetInfoView?.Close();
            aboutWindow?.Close();
            trayVM.Platform.AbortCurrentCalibaration();
            wizardWindow.Close();
        }

        /// <summary>
        /// The clicked item's data context is the profile itself; it becomes its parent's current
        /// profile and a preset-changed event carries its ID to other listeners.
        /// </summary>
        private void SelectProfileClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
            if (mi != null)
            {
                IMonitorProfileDBStore info = mi.DataContext as IMonitorProfileDBStore;
                if (info != null)
                {
                    info.Parent.CurrentProfile = info;
                    EventAggregator.Instance.Publish(new CurrentPresetChangedEvent(this, null, info.ProfileID));
                }
            }
        }

        /// <summary>
        /// Dispatches on the item type carried by the menu item's data context; clicks whose
        /// context is not a menu-item info object are ignored.
        /// </summary>
        private void MenuItemClicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
            if (mi != null)
            {
                TrayWindowVM.MonitorMenuItemInfo info = mi.DataContext as TrayWindowVM.MonitorMenuItemInfo;
                if (info != null)
                {
                    switch (info.ItemType)
                    {
                        case MonitorMenuItemType.About:
                            {
                                if( aboutWindow != null && aboutWindow.IsVisible)
                                {
                                    aboutWindow.Activate();
                                    break;
                                }
                                aboutWindow = new AboutWindow();
                                aboutWindow.DataContext = trayVM;
                                // ShowDialog blocks here until the dialog closes.
                                aboutWindow.ShowDialog();
                            }
                            break;
                        case MonitorMenuItemType.Exit:
                            System.Windows.Application.Current.Shutdown();
                            break;
                        case MonitorMenuItemType.PresetInfo:
                            {
                                if (presetInfoView != null && presetInfoView.IsVisible)
                                {
                                    presetInfoView.Activate();
                                    break;
                                }
                                presetInfoView = new PresetInfoView();
                                presetInfoView.DataContext = new PresetInfoViewModel(trayVM.Platform);
                                presetInfoView.ShowDialog();
                            }
                            break;
                        case MonitorMenuItemType.PresetMenuItem:
                            {
                                // Flags the current profile as updating before the switch is
                                // handed to a pool thread, so the menu can show the pending state
                                // straight away.
                                info.Info.CurrentProfile.profileState = ProfileMenuItemState.PresetInfoViewUpdating;
                                ThreadPool.QueueUserWorkItem(delegate (object state) {
                                    // The profile assignment runs off the UI thread; only the
                                    // event is published back on it, and only when a preset is
                                    // attached to the item.
                                    info.Info.CurrentProfile = info.PresetInfo;
                                    ActionExtentions.OnUIThread(delegate
                                    {
                                        if (info.PresetInfo != null)
                                        {
                                            EventAggregator.Instance.Publish(new CurrentPresetChangedEvent(this, null, info.PresetInfo.ProfileID));
                                        }
                                    });
                                });
                                break;
                            }
                        case MonitorMenuItemType.Restore_Luminance:
                            trayVM.RestoreLuminance();
                            break;
                        case MonitorMenuItemType.Restore_Power_Profile:
                            trayVM.RestorePowerProfile();
                            break;
                        case MonitorMenuItemType.Restore_Factory_Cal:
                            trayVM.RestoreFactoryCal(wizardWindow.DataContext);
                            break;
                        case MonitorMenuItemType.CalibrateWizard:
                            {
                                // Any open About or preset-info dialog is closed first, so the
                                // wizard is the only one of these windows open.
                                if (IsPresetInfoWindowOpen)
                                {
                                    presetInfoView.Close();
                                }
                                if (IsAboutWindowOpen)
                                {
                                    aboutWindow.Close();
                                }
                                if (wizardWindow.IsVisible)
                                {
                                    wizardWindow.Activate();
                                    break;
                                }
                                IMonitor compatibleMonitor = FindCompatibleMonitor();
                                // With no built-in monitor and no available monitor at all, the
                                // click does nothing.
                                if (compatibleMonitor == null)
                                {
                                    break;
                                }
                                // Shown before positioning so the window has a presentation
                                // source; without one the scaling lookup falls back to 1.0.
                                wizardWindow.Show();
                                Utility.SetWindowToMonitor(compatibleMonitor, wizardWindow);
                                (wizardWindow.DataContext as CalibrateWizardWindowVM)?.StartCalibrationSession(trayVM.BuildInMonitor);
                                break;
                            }
                        case MonitorMenuItemType.Restart_For_Discrete_GPU_On:
                            trayVM.RebootDiscrete();
                            break;
                        case MonitorMenuItemType.Restart_For_Discrete_GPU_Off:
                            trayVM.RebootRebuildOEM();
                            break;
                        case MonitorMenuItemType.BackupDB:
                            trayVM.BackupDB(this);
                            break;
                        case MonitorMenuItemType.RestoreDB:
                            trayVM.RestoreDB(this);
                            break;
                    }
                }
            }
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            AppTrayIcon.Dispose();
        }

        void MonitorObserver_AvailableMonitorsChanged(object sender, EventArgs e)
        {
            // Queued asynchronously, so menu updates and window closes happen on the UI thread
            // whichever thread raised the event.
            System.Windows.Application.Current.Dispatcher.BeginInvoke
            (
                    new System.Action
                        (
                            () =>
                            {
                                trayVM.UpdateMenuOnAvailableMonitorsChanged();
                                if (trayVM.BuildInMonitor == null)
                                {
                                    UpdateOnNoCalibratableMonitorsFound();
                                }
                            }
                        )
            );
        }

        /// <summary>
        /// Only logs the new power mode; monitor power-on is handled in the window message hook.
        /// </summary>
        void OnPowerChange(object s, PowerModeChangedEventArgs e)
        {
            AppLogger.WriteDebugMessage(UI_IO_DebugDevice.DDC, $"OnPowerChange Mode={e.Mode}");
        }

        /// <summary>
        /// Prefers the built-in monitor; otherwise takes the first entry of the available list, and
        /// returns null when that list is empty.
        /// </summary>
        IMonitor FindCompatibleMonitor()
        {
            IMonitor result = trayVM.BuildInMonitor;
            if (result == null)
            {
                List<IMonitor> monitorsList = trayVM.Platform.WSC_BootStrapper.MonitorObserver.AvailableMonitors.ToList();
                if (monitorsList.Count > 0)
                {
                    result = monitorsList[0];
                }
            }
            return result;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_POWERBROADCAST = 0x0218;
            const int PBT_POWERSETTINGCHANGE = 0x8013;

            // Only power-setting-change broadcasts are examined; lParam then points to a setting
            // record that is copied into a managed structure.
            if (msg == WM_POWERBROADCAST && wParam.ToInt32() == PBT_POWERSETTINGCHANGE)
            {
                MonitorPowerManagement.POWERBROADCAST_SETTING ps = (MonitorPowerManagement.POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(MonitorPowerManagement.POWERBROADCAST_SETTING));

                if (ps.PowerSetting == MonitorPowerManagement.GUID_MONITOR_POWER_ON)
                {
                    bool radeonGPU = false;
                    if (ps.Data == 1) //1 on
                    {//0 off
                        // Queries WMI for every video controller and stops at the first whose
                        // lowercased name contains the searched substring.
                        ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_VideoController");

                        foreach (ManagementObject videoController in searcher.Get())
                        {
                            var name = videoController["Name"].ToString();
                            var searchString = "radeon";

                            if (name.ToLower().IndexOf(searchString) != -1)
                            {
                                radeonGPU = true;
                                break;
                            }
                        }

                        if (radeonGPU)
                        {
                            // Monitors are reset before their lookup tables are reapplied, and
                            // both run only when a matching controller was found.
                            trayVM.Platform.WSC_BootStrapper.MonitorObserver.ResetMonitors();                            
                            trayVM.Platform.WSC_BootStrapper.MonitorObserver.ReApplyLUTs(1);
                        }

                    }
                }
            }
            // Handled is never set, so WPF and later hooks still process every message.
            return IntPtr.Zero;
        }

        #endregion

    }
}
