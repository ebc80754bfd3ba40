using System;
using System.Collections.Generic;
using System.IO;
using CalAppPlatform;
using CalWinCOM;
using Xunit;

namespace CalTests
{
    /// <summary>
    /// 012's wrappers over the stand-in engine, reached through WinCOM_Bootstrapper. The stand-in's source and
    /// meter share one virtual panel, so tests that show patterns run in one collection.
    /// </summary>
    [Collection("VirtualPanel")]
    public class Cal012Tests : IDisposable
    {
        readonly string loaderFile = Path.GetTempFileName();
        readonly WinCOM_Bootstrapper platform;

        public Cal012Tests()
        {
            platform = new WinCOM_Bootstrapper(new Paths { LoaderFilePath = loaderFile }, "tester", DateTime.Now);
        }

        public void Dispose()
        {
            platform.Loader.Dispose();
            File.Delete(loaderFile);
        }

        [Fact]
        public void MeterReadFollowsThePatternTheSourceShows()
        {
            ICalSource source = platform.FactorySource.GetSource(new SourceInit());
            ICalMeter meter = platform.FactorySource.GetMeter(12345678, new MeterInfo { MeterTypeID = 11 });
            Assert.True(meter.IsConnected && !meter.IsLicensed);

            Func<int, int, int, double[]> read = (r, g, b) =>
            {
                Assert.True(source.CommandRGB(r, g, b, false, 10));
                Assert.True(meter.ReadXYZ(0));
                return new[] { meter.X, meter.Y, meter.Z };
            };
            double[] white = read(255, 255, 255), grey = read(128, 128, 128), red = read(255, 0, 0), green = read(0, 255, 0);

            Assert.True(white[1] > grey[1] && grey[1] > 0);
            Assert.True(red[0] / (red[0] + red[1] + red[2]) > green[0] / (green[0] + green[1] + green[2]));
            Assert.True(meter.ReadSpectrum(0) && meter.SpectrumSamples > 0);
        }

        [Fact]
        public void LoaderKeepsTheUserAndRefusesLicencesAndHiddenData()
        {
            Assert.Equal("tester", platform.Loader.UserName);
            Assert.False(platform.LicenseControler.LicenseAdd("any-licence", "12345678"));
            Assert.ThrowsAny<Exception>(() => platform.Loader.DecryptObject("passphrase", "signature", "key", new byte[] { 1, 2, 3 }));
            Assert.False(platform.FactorySource.GetMeter(12345678, new MeterInfo { MeterTypeID = 3 }).IsConnected);
        }

        [Fact]
        public void DisplayLutLoadReportsTheEnginesFailure()
        {
            ICalDisplay display = platform.FactorySource.GetDisplay(new DisplayInit());
            Assert.True(display.IsConnected);
            Assert.False(display.LoadThreeDLut(Path.GetTempPath(), "missing.3dl", 0));
            Assert.False(((CalDisplayCOM)display).LoadOneDLut(Path.GetTempPath(), "missing.1dl", 0));
        }

        class Paths : ILoaderPaths
        {
            public string LoaderFilePath { get; set; }
            public string CommonDirPath => Path.GetTempPath();
            public string DataFolderPath => Path.GetTempPath();
            public string LoggingPath => Path.GetTempPath();
            public string LanguagesSettingsPath => null;
            public string ResourcesXmlPath => null;
            public Dictionary<string, string> AllXmlNodes { get; } = new Dictionary<string, string>();
        }

        class MeterInfo : IMeterDeviceInfo
        {
            public int MeterTypeID { get; set; }
            public string Dll => string.Empty;
        }

        class SourceInit : ISourceHardwareInit
        {
            public int HadwareID => 61;
            public string Dll => string.Empty;
            public string Path => string.Empty;
            public string IP => string.Empty;
            public bool EXE => false;
            public bool Socket => false;
            public bool COMM => false;
            public int CommPort => 0;
            public bool Addressable => false;
            public int CommGroup => 0;
            public int CommID => 0;
        }

        class DisplayInit : IDisplayInitObject
        {
            public int DisplayID => 43;
            public IDisplayDeviceInfo DisplayInfo => null;
            public int InstanceNumber => 0;
            public bool Socket => false;
            public string IP => string.Empty;
            public int SocketPort => 0;
            public int GridX => 0;
            public int GridY => 0;
            public bool COMM => false;
            public int CommPort => 0;
            public bool Addressable => false;
            public int CommGroup => 0;
            public int CommID => 0;
            public bool EXE => false;
            public string Dll => string.Empty;
        }
    }
}
