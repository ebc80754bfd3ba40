using System;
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
