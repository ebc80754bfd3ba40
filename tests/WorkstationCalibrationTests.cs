using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using CALMANV5Lib;
using Cal.CalIO;
using CalAppPlatform;
using CalWinCOM;
using ClientPlatform;
using IxnoVel;
using WorkstationUI_Model;
using XmlDB;
using Xunit;

namespace CalTests
{
    public partial class WorkstationTests
    {
        /// <summary>
        /// The workstation's hardware: the direct display and source from 002's factory over the workstation client,
        /// meters from the stand-in engine (the virtual meter reads the virtual panel).
        /// </summary>
        private class WorkstationFactory : IHardwareFactorySource
        {
            readonly WorkstationHardwareFactorySource direct;
            readonly COM_HardwareFactorySource meters = new COM_HardwareFactorySource();
            public WorkstationFactory(ClientBootstrapper client) { direct = new WorkstationHardwareFactorySource(client); }
            public ICalMeter GetMeter(int meterSerial, IMeterDeviceInfo deviceInfo) => meters.GetMeter(meterSerial, deviceInfo);
            public ICalMeter GetMeter(int manufacturer, string ipAddress, out string meterInfo) => meters.GetMeter(manufacturer, ipAddress, out meterInfo);
            public ICalSource GetSource(ISourceHardwareInit sourceInit) => direct.GetSource(sourceInit);
            public ICalDisplay GetDisplay(IDisplayInitObject displayInit) => direct.GetDisplay(displayInit);
            public ICalUIRT GetUIRT() => null;
            public void CancelMeterConnect() { }
            public void CancelSourceConnect() { }
            public void CancelDisplayConnect() { }
            public string InventoryMetersUSB() => meters.InventoryMetersUSB();
            public string InventoryMeterSerial(int manufacturerMask, int portNumber) => meters.InventoryMeterSerial(manufacturerMask, portNumber);
        }

        private class WorkstationPlatform : WinCOM_Bootstrapper
        {
            static ClientBootstrapper client;
            public WorkstationPlatform(ClientBootstrapper workstation) : base(Init(workstation), "tester", DateTime.Now) { }
            static ILoaderPaths Init(ClientBootstrapper workstation) { client = workstation; return new LoaderInfo("Loader.ccfx"); }
            protected override IHardwareFactorySource GetFactorySource() => new WorkstationFactory(client);
        }

        /// <summary>The GPU's colour management: its ramp drives the virtual panel's grayscale.</summary>
        private class PanelRampCMS : PanelCMS, IMonitorCMS
        {
            public new bool SetUserGammaRamp(RAMP ramp, bool saveToDB)
            {
                base.SetUserGammaRamp(ramp, saveToDB);
                VirtualPanel.SetGrayscaleLut(Enumerable.Range(0, 256).ToDictionary(i => i, i => new[] { ramp.Red[i] / 655.35, ramp.Green[i] / 655.35, ramp.Blue[i] / 655.35 }));
                return true;
            }
        }

        /// <summary>
        /// WUI's calibration run (017's DoCurrentCalibration) on the direct display and source over 015's command
        /// processing: the shown patterns go to the virtual panel, the GPU ramp the run writes drives it, the virtual
        /// meter reads it. The panel is gamma 2.2 and the target 2.4.
        /// </summary>
        [Fact]
        public void CalibrationRunTakesThePanelToItsTargets()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            ContextManager manager = null;
            try
            {
                var workstation = new ClientPlatform.Windows.WindowsWorkstationBootstrapper(null, new XML_ClientDBProvier(path), null, null, true);
                var cms = new PanelRampCMS();
                cms.SetUserGammaRamp(RAMP.GetDefaultRamp(), false);
                var monitor = new ClientPlatform.Windows.Monitor(@"\\.\DISPLAY1", null, true, "", new XML_ClientDBProvier(path)) { CMS = cms, MonitorDDC = new ClientPlatform.Windows.WinMonitorDDC(0, 0) };
                workstation.MonitorObserver.AvailableMonitors.Clear();
                workstation.MonitorObserver.AvailableMonitors.Add(monitor);
                workstation.MonitorObserver.CurrentMonitor = monitor;
                workstation.PatternRequested += (sender, e) =>
                {
                    var rgb = e.Command.PatternData[PatternDataType.PATTERN_INFO] as RGB_SourcePattern;
                    if (rgb != null) VirtualPanel.ShowRGB(rgb.RedLevel, rgb.GreenLevel, rgb.BlueLevel, !rgb.Is8Bit);
                };
                VirtualPanel.SetVideoRange(false);

                var engine = new Bootstrapper(new WorkstationPlatform(workstation), null);
                var context = (WorkstationMainContext)FormatterServices.GetUninitializedObject(typeof(WorkstationMainContext));
                Type type = typeof(WorkstationMainContext);
                type.GetProperty("CalIO_BootStrapper", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, engine);
                manager = engine.GetNewContextManager(null);
                type.GetProperty("CalContextManager").SetValue(context, manager);
                type.GetProperty("WSC_BootStrapper").SetValue(context, workstation);
                type.GetMethod("SetDirectHardware", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(context, null);
                manager.SourceResponse.Delay = 0;

                ICalibrationTargetSet targets = monitor.CurrentProfile.CurrentProfileTargets;
                targets.Gamma = 2.4;
                object outcome = "not completed";
                var done = new ManualResetEvent(false);
                context.DoCurrentCalibration(targets, result => { outcome = result; done.Set(); });

                Assert.True(done.WaitOne(60000));
                Assert.Null(outcome);
                Assert.NotEqual(RAMP.GetDefaultRamp().Red[128], cms.UserGammaRamp.Red[128]);
                CalContext check = manager.GetNewContext(new OptionsMaster("check") { IsVideoLevels = false });
                targets.SetOptions(check.Options);
                check.Options.SelectedGrayscaleLevels = check.Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "10_Point");
                Assert.True(Cal010HardwareTests.Run(new MeterCommand(RunType.GrayScale, MeterCommandTypes.ReadAll), check));
                foreach (MeasureDataPoint point in check.Data.GrayScaleData.Measurements.Skip(1))
                    Assert.InRange(point.Y, point.Target_Y * 0.98, point.Target_Y * 1.02);
            }
            finally
            {
                // The workstation's hardware (and the virtual display and source its factory made) leaves the engine.
                foreach (SourceHardwareResponse source in manager?.ConnectedSourceResponses ?? new SourceHardwareResponse[0])
                    manager.RemoveSource(source);
                foreach (DisplayHardwareResponse display in manager?.ConnectedDisplayResponses ?? new DisplayHardwareResponse[0])
                    manager.RemoveDisplay(display);
                VirtualPanel.SetGrayscaleLut(new System.Collections.Generic.Dictionary<int, double[]>());
                File.Delete(path);
            }
        }
    }
}
