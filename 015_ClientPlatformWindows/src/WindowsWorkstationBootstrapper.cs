using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalAppPlatform;

namespace ClientPlatform.Windows
{
    /// <summary>
    /// The workstation client on Windows: finds the attached displays and carries out the
    /// pattern generator and monitor commands on the current one.
    /// </summary>
    public class WindowsWorkstationBootstrapper : ClientBootstrapper
    {
        private readonly SynchronizationContext syncContext;
        private readonly ICalLogWriter logger;
        private readonly AppPaths appPaths;

        /// <summary>
        /// Raised (on the UI context) with the pattern of a SOURCE_PATTERN_SINGLE command, for the
        /// window that shows patterns.
        /// </summary>
        public event EventHandler<PatternEventArgs> PatternRequested;

        public WindowsWorkstationBootstrapper(SynchronizationContext syncContext, IClientDBProvider dbProvider, ICalLogWriter logger, AppPaths appPaths, bool cmsEnabled)
        {
            this.syncContext = syncContext;
            this.logger = logger;
            this.appPaths = appPaths;
            MonitorObserver = new WindowsMonitorObserver(dbProvider, cmsEnabled);
        }

        protected override ResponseCommands ProcessCommand(PatGenCommandBase command)
        {
            var monitors = MonitorObserver.AvailableMonitors;
            IMonitor monitor = MonitorObserver.CurrentMonitor;
            switch (command.Command)
            {
                case Commands.SOURCE_PATTERN_SINGLE:
                case Commands.SOURCE_SET_PATTERN_GEN_SETTING:
                    object pattern;
                    if (command.PatternData.TryGetValue(PatternDataType.PATTERN_INFO, out pattern))
                        PatternSettings.CurrentPattern = pattern as ISourcePattern;
                    var args = new PatternEventArgs(command);
                    var handler = PatternRequested;
                    if (handler != null)
                    {
                        if (syncContext != null)
                            syncContext.Send(state => handler(this, args), null);
                        else
                            handler(this, args);
                    }
                    return ResponseCommands.ACK;
                case Commands.GetMonitorList:
                    command.SetResponse_GetMonitors(Enumerable.Range(0, monitors.Count).ToDictionary(i => i, i => monitors[i].Name));
                    return ResponseCommands.ACK;
                case Commands.GetActiveMonitorID:
                    int index = monitors.IndexOf(monitor);
                    command.SetResponse_GetCurrentMonitor(new KeyValuePair<ushort, string>((ushort)Math.Max(index, 0), monitor != null ? monitor.Name : string.Empty));
                    return ResponseCommands.ACK;
                case Commands.SetActiveMonitorID:
                    int newIndex = Convert.ToInt32(command.PatternData[PatternDataType.ActiveMonitorID]);
                    if (newIndex < 0 || newIndex >= monitors.Count)
                        return ResponseCommands.NACK;
                    MonitorObserver.CurrentMonitor = monitors[newIndex];
                    return ResponseCommands.ACK;
            }

            if (monitor == null)
                return ResponseCommands.NACK;
            IMonitorCMS cms = monitor.CMS;
            IMonitorDDC ddc = monitor.MonitorDDC;
            switch (command.Command)
            {
                case Commands.GetDisplayCaps:
                    command.PatternData[PatternDataType.IsMatrixCMS] = cms != null && cms.SupportsMatrix;
                    return ResponseCommands.ACK;
                case Commands.GetCurrentRamp:
                    command.SetResponse_GetLUT(cms != null ? cms.UserGammaRamp : RAMP.GetDefaultRamp());
                    return ResponseCommands.ACK;
                case Commands.UpdateLUT:
                    var ramp = (IRamp)command.PatternData[PatternDataType.Ramp];
                    return cms != null && cms.SetUserGammaRamp(new RAMP { Red = ramp.Red, Green = ramp.Green, Blue = ramp.Blue }, false) ? ResponseCommands.ACK : ResponseCommands.NACK;
                case Commands.GetColorMatrix:
                    command.PatternData[PatternDataType.MatrixCMS] = cms != null ? new MatrixCMS(cms.UserMatrix.Matrix) : new MatrixCMS();
                    return ResponseCommands.ACK;
                case Commands.SetMatrixValues:
                    return cms != null && cms.SetUserMatrix((MatrixCMS)command.PatternData[PatternDataType.MatrixCMS], false) ? ResponseCommands.ACK : ResponseCommands.NACK;
                case Commands.SetICC:
                    var profile = (ICC_Profile)command.PatternData[PatternDataType.ICC];
                    if (AppPaths.DisableWrites || appPaths == null)
                        return ResponseCommands.ACK;
                    Directory.CreateDirectory(appPaths.ICC_Path);
                    File.WriteAllBytes(Path.Combine(appPaths.ICC_Path, monitor.UniqueIdentifier + ".icc"), profile.GetBytes());
                    return ResponseCommands.ACK;
                case Commands.GetCaps:
                    command.SetResponse_GetDDC_Caps(ddc != null && ddc.DDC_Supported ? string.Join(" ", Enum.GetValues(typeof(DefinedCaps)).Cast<int>().Select(cap => cap.ToString("X2"))) : string.Empty);
                    return ResponseCommands.ACK;
                case Commands.GetControlValues:
                    ushort min = 0, max = 0, cur = 0, inc = 0, def = 0;
                    if (ddc == null || !ddc.GetLLCapVals(Convert.ToByte(command.PatternData[PatternDataType.Command]), ref min, ref max, ref cur, ref inc, ref def))
                        return ResponseCommands.NACK;
                    command.SetResponse_GetDDC_Val(min, cur, max, inc, def);
                    return ResponseCommands.ACK;
                case Commands.SetControlValues:
                    return ddc != null && ddc.SetCapVal(Convert.ToByte(command.PatternData[PatternDataType.Command]), Convert.ToUInt16(command.PatternData[PatternDataType.Value])) ? ResponseCommands.ACK : ResponseCommands.NACK;
                case Commands.UpdateDevice:
                    return ResponseCommands.ACK;
                default:
                    logger.WriteLogError(UI_IO_DebugDevice.ClientStack.ToString(), "Unhandled command " + command.Command);
                    return ResponseCommands.NACK;
            }
        }
    }

    public class PatternEventArgs : EventArgs
    {
        public PatternEventArgs(PatGenCommandBase command)
        {
            Command = command;
        }

        public PatGenCommandBase Command { get; private set; }
    }

    /// <summary>
    /// The displays Windows reports, each with its presets; colour management through AMD's
    /// library when it is installed. The primary display starts as the current one.
    /// </summary>
    public class WindowsMonitorObserver : MonitorObserverBase
    {
        public WindowsMonitorObserver(IClientDBProvider dbProvider, bool cmsEnabled)
        {
            var screens = System.Windows.Forms.Screen.AllScreens;
            for (int i = 0; i < screens.Length; i++)
            {
                var screen = screens[i];
                var monitor = new Monitor(screen.DeviceName, null, screen.Primary, "Passthrough", dbProvider);
                monitor.MonitorBounds = screen.Bounds;
                monitor.MonitorDDC = new WinMonitorDDC(screen.Bounds.X + screen.Bounds.Width / 2, screen.Bounds.Y + screen.Bounds.Height / 2);
                try
                {
                    monitor.CMS = new CMS_AMD(monitor, 0, i) { UserCMSEnabled = cmsEnabled };
                }
                catch (DllNotFoundException)
                {
                    // No AMD driver: the display has no colour management.
                }
                catch (EntryPointNotFoundException)
                {
                }
                AvailableMonitors.Add(monitor);
                if (screen.Primary)
                    CurrentMonitor = monitor;
            }
            InitialCMS_State = cmsEnabled;
        }
    }
}
