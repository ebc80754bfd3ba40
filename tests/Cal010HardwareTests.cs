using System;
using System.Linq;
using System.Threading;
using Cal.CalIO;
using CALMANV5Lib;
using CalWinCOM;
using Xunit;

namespace CalTests
{
    /// <summary>
    /// 010's contexts and hardware wrappers, joined by the engine itself: Bootstrapper over 012's platform on the
    /// stand-in engine, the loader file and hardware lists beside the program, ContextManager, CalMeter.
    /// </summary>
    [Collection("VirtualPanel")]
    public class Cal010HardwareTests
    {
        readonly Bootstrapper engine = new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);

        static XYZReadResult Read(CalMeter meter)
        {
            using (AutoResetEvent done = new AutoResetEvent(false))
            {
                meter.DoRead(done, new ReadTypeInfo(ReadTypes.XYZ, false));
                Assert.True(done.WaitOne(0));
            }
            return (XYZReadResult)meter.LastRead;
        }

        /// <summary>
        /// The stand-in refuses every device licence, so no pattern source connects; the test puts the light in
        /// front of the meter itself.
        /// </summary>
        [Fact]
        public void VirtualMeterReadsTheLightInFrontOfIt()
        {
            ContextManager manager = engine.GetNewContextManager(null);
            manager.AddMeter(new MeterInitObject(11, "12345678", engine.ConfigManager.SupportedMeters[11]));
            CalMeter meter = manager.GetNewContext(new OptionsMaster("test")).Meter;

            VirtualPanel.ShowRGB(255, 255, 255, false);
            XYZReadResult white = Read(meter);
            VirtualPanel.ShowRGB(128, 128, 128, false);
            XYZReadResult grey = Read(meter);

            Assert.True(white.ValidRead);
            Assert.Equal(100, white.Y, 1);
            Assert.Equal(95.05, white.X, 1);
            Assert.True(grey.Y > 0 && grey.Y < white.Y);
        }

        /// <summary>
        /// A context on the virtual meter, the stand-in pattern source and the virtual display, reset. The stand-in
        /// refuses the source's licence, so the source is made as the factory makes it once its licence is accepted.
        /// </summary>
        internal static CalContext VirtualContext(Bootstrapper engine)
        {
            ContextManager manager = engine.GetNewContextManager(null);
            manager.AddMeter(new MeterInitObject(11, "12345678", engine.ConfigManager.SupportedMeters[11]));
            manager.SourceResponse = new SourceHardwareResponse(new CalPatternSource(new SourceInitObject("VirtualSource", 0, engine.ConfigManager.SupportedSources["VirtualSource"])));
            CalContext context = manager.GetNewContext(new OptionsMaster("test"));
            context.Display.Reset_1D_LUT();
            context.Display.ResetCMS();
            return context;
        }

        internal static bool Run(IIOCommandAction action, CalContext context)
        {
            ContextIOCommand command = new ContextIOCommand(action, context);
            IOManager.Instance.EnqueueSyncCommand(command);
            return command.WaitHandle.WaitOne(60000);
        }

        [Fact]
        public void SourceCommandThroughTheQueueShowsTheRgbPatternTheMeterReads()
        {
            CalContext context = VirtualContext(engine);
            var red = new CalAppPlatform.RGB_SourcePattern { RedLevel = 235, GreenLevel = 16, BlueLevel = 16, Is8Bit = true, IsVideoLevel = true };

            Assert.True(Run(new PatternSourceSpecialtyRGBCommand(red, PatternShowTypes.DisplayNow), context));

            XYZReadResult read = Read(context.Meter);
            Assert.Equal(21.26, read.Y, 1);
            Assert.Equal(0.64, read.X / (read.X + read.Y + read.Z), 2);
        }

        [Fact]
        public void GrayscaleSeriesReadThroughTheQueueFillsTheDataSet()
        {
            CalContext context = VirtualContext(engine);
            context.Options.SelectedGrayscaleLevels = context.Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "10_Point");

            Assert.True(Run(new MeterCommand(RunType.GrayScale, MeterCommandTypes.ReadAll), context));

            double[] Y = context.Data.GrayScaleData.Measurements.Select(point => point.Y).ToArray();
            Assert.Equal(11, Y.Length);
            Assert.Equal(100, Y.Last(), 0);
            Assert.Equal(100 * Math.Pow(0.5, 2.2), Y[5], 0);
            Assert.True(Y.Zip(Y.Skip(1), (low, high) => high > low).All(rising => rising));
        }

        [Fact]
        public void PeakSearchOnAGrayscaleWithoutPeaksDoesNotThrow()
        {
            CalContext context = VirtualContext(engine);
            context.Options.SelectedGrayscaleLevels = context.Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "10_Point");
            Assert.True(Run(new MeterCommand(RunType.GrayScale, MeterCommandTypes.ReadAll), context));
            context.Data.GrayScaleData.SetExpectedPoints(7);

            Assert.Null(Record.Exception(() => context.Data.GrayScaleData.FindPointAlignment()));
        }

        [Fact]
        public void CancellingAContinuousReadEndsIt()
        {
            CalContext context = VirtualContext(engine);
            ContextIOCommand command = new ContextIOCommand(new MeterCommand(RunType.GrayScale, MeterCommandTypes.ReadContinuous, context.Options.WhiteLevel), context);
            IOManager.Instance.EnqueueSyncCommand(command);

            Assert.False(command.WaitHandle.WaitOne(500));
            IOManager.Instance.Cancel(context);
            Assert.True(command.WaitHandle.WaitOne(10000));
        }

        /// <summary>
        /// The workstation calibration removes its context in the final command's completion and then checks it for
        /// a cancel: the removal alone is no cancel.
        /// </summary>
        [Fact]
        public void ContextRemovedInItsOwnCommandsCompletionIsNotCancelled()
        {
            CalContext context = VirtualContext(engine);
            ContextIOCommand command = new ContextIOCommand(new PatternSourceSpecialtyRGBCommand(new CalAppPlatform.RGB_SourcePattern { RedLevel = 255, GreenLevel = 255, BlueLevel = 255, Is8Bit = true }, PatternShowTypes.DisplayNow), context);
            bool cancelled = true;
            command.CommandComplete += (sender, e) =>
            {
                context.Manager.RemoveContext(context);
                cancelled = context.IOCancled;
            };

            IOManager.Instance.EnqueueSyncCommand(command);

            Assert.True(command.WaitHandle.WaitOne(60000));
            Assert.False(cancelled);
        }

        [Fact]
        public void ModeChangeWithOnlyAUserCalibratedProfileFallsBackToAPassiveOne()
        {
            ContextManager manager = engine.GetNewContextManager(null);
            manager.AddMeter(new MeterInitObject(11, "12345678", engine.ConfigManager.SupportedMeters[11]));
            MeterSettingsAndProfiles settings = manager.GetNewContext(new OptionsMaster("test")).Meter.SettingsAndProfiles;
            settings.AddProfile("Mine").Matrix.X.X = 2;
            MeterProfile_XML_Root xml = settings.GetXMLData();
            xml.Profiles = xml.Profiles.Where(profile => profile.Name == "Mine").ToArray();
            xml.Profiles[0].Mode = new MeterMode { Key = "a" };
            var loaded = new MeterSettingsAndProfiles(xml);

            loaded.Mode = new MeterMode { Key = "b" };
            Assert.True(loaded.CurrentProfile.IsPassive);
        }

        [Fact]
        public void SourceWhoseLicenceIsRefusedIsNotConnected()
        {
            ContextManager manager = engine.GetNewContextManager(null);
            SourceDeviceInfo source = engine.ConfigManager.SupportedSources["VirtualSource"];

            Assert.Null(manager.AddSource(new SourceInitObject("VirtualSource", 0, source)));
            Assert.Null(manager.GetNewContext(new OptionsMaster("test")).Source);
        }

        [Fact]
        public void MeterThatDoesNotConnectFailsAndReadsNothing()
        {
            ContextManager manager = engine.GetNewContextManager(null);
            MeterDeviceInfo absent = new MeterDeviceInfo() { MeterTypeID = 3, Model = "Absent", ExposuresLow = new LowLightExposureModes(), ExposuresHigh = new MeterDeviceExposuresHigh() };

            MeterHardwareResponse response = manager.AddMeter(new MeterInitObject(3, "1", absent));

            Assert.Equal(HardwareConnectionStatus.Failure, response.Status);
            Assert.False(Read(response.Meter).ValidRead);
        }
    }
}
