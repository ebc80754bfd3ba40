using System;
using System.IO;
using System.Linq;
using System.Text;
using ClientPlatform;
using CalAppPlatform;
using IxnoVel;
using WorkstationUI_Model;
using XmlDB;
using Xunit;

namespace CalTests
{
    public partial class WorkstationTests
    {
        private static byte[] Edid()
        {
            var edid = new byte[128];
            new byte[] { 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0 }.CopyTo(edid, 0);
            edid[8] = 0x10; edid[9] = 0xAC;                 // "DEL"
            edid[10] = 0x34; edid[11] = 0x12;               // product 0x1234
            edid[12] = 4; edid[13] = 3; edid[14] = 2; edid[15] = 1;   // serial 0x01020304, LSB first
            edid[16] = 10; edid[17] = 30;                   // week 10 of 2020
            edid[25] = 0xC0;                                // red x low bits 11
            edid[27] = 0xA0;                                // red x high bits: (160 << 2 | 3) / 1024
            edid[33] = 0x50; edid[34] = 0x54;               // white 320/1024, 336/1024
            edid[57] = 0xFC;
            Encoding.ASCII.GetBytes("PANEL 27\n    ").CopyTo(edid, 59);
            return edid;
        }

        [Fact]
        public void EdidBlockParsesIntoItsFields()
        {
            var parsed = new EDID_Data(Edid());

            Assert.Equal("DEL", parsed.Manufacturer);
            Assert.Equal(0x1234, parsed.ProductCode);
            Assert.Equal(0x01020304u, parsed.SerialNumberInt);
            Assert.Equal("16909060", parsed.SerialNumber);
            Assert.Equal(2020, parsed.Year);
            Assert.Equal(10, parsed.Week);
            Assert.Equal("PANEL 27", parsed.Model);
            Assert.True(parsed.HasChromaticity);
            Assert.Equal(643 / 1024.0, parsed.RedX, 6);
            Assert.Equal(320 / 1024.0, parsed.WhiteX, 6);
            Assert.Equal(336 / 1024.0, parsed.WhiteY, 6);
        }
    

        private class SourceInit : ISourceHardwareInit
        {
            public int HadwareID { get; set; }
            public string Dll { get { return ""; } }
            public string Path { get { return ""; } }
            public string IP { get { return ""; } }
            public bool EXE { get { return false; } }
            public bool Socket { get { return false; } }
            public bool COMM { get { return false; } }
            public int CommPort { get { return 0; } }
            public bool Addressable { get { return false; } }
            public int CommGroup { get { return 0; } }
            public int CommID { get { return 0; } }
        }

        private class DisplayInit : IDisplayInitObject
        {
            public int DisplayID { get; set; }
            public IDisplayDeviceInfo DisplayInfo { get { return null; } }
            public int InstanceNumber { get { return 1; } }
            public bool Socket { get { return false; } }
            public string IP { get { return ""; } }
            public int SocketPort { get { return 0; } }
            public int GridX { get { return 1; } }
            public int GridY { get { return 1; } }
            public bool COMM { get { return false; } }
            public int CommPort { get { return 0; } }
            public bool Addressable { get { return false; } }
            public int CommGroup { get { return 0; } }
            public int CommID { get { return 0; } }
            public bool EXE { get { return false; } }
            public string Dll { get { return ""; } }
        }

        [Fact]
        public void HardwareFactoryHandsSimulatedSourceAndDisplayForUnknownIds()
        {
            var factory = new WorkstationHardwareFactorySource(null);

            ICalSource source = factory.GetSource(new SourceInit { HadwareID = 999 });
            Assert.IsType<CalSourceSim>(source);
            Assert.Same(source, factory.GetSource(new SourceInit { HadwareID = 998 }));
            Assert.NotSame(source, factory.GetSource(new SourceInit { HadwareID = 61 }));
            Assert.True(source.CommandRGB(10, 20, 30, false, 10));
            Assert.Equal(20, ((CalSourceSim)source).GreenLevel);

            ICalDisplay display = factory.GetDisplay(new DisplayInit { DisplayID = 999 });
            Assert.IsType<CalDisplaySim>(display);
            display.SetRGB(128, 1, 2, 3, true);
            Assert.Equal(2, display.GetGreen(128));
        }

        [Fact]
        public void BrandFileSwitchesTheFeaturesTheStartChecks()
        {
            Assert.False(WorkstationFeatures.RequiresFactory);
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "<BrandInfo><Identity ApplicationName=\"Workstation\"/><Features RequiresFactory=\"true\" RequiresDedicatedGPU=\"false\"/><Images logo=\"logo.png\"/></BrandInfo>");
                WorkstationFeatures.UpdateFromBrandInfoFile(path);
                Assert.Equal("Workstation", WorkstationFeatures.AppName);
                Assert.True(WorkstationFeatures.RequiresFactory);
                Assert.False(WorkstationFeatures.RequiresDedicatedGPU);
                Assert.Equal(Path.Combine(Path.GetDirectoryName(path), "logo.png"), WorkstationFeatures.GetBrandImage("logo"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        private class PanelCMS : IMonitorCMS
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            public bool UserCMSEnabled { get; set; }
            public RAMP DefaultGammaRamp { get { return RAMP.GetDefaultRamp(); } }
            public RAMP UserGammaRamp { get; private set; }
            public bool SupportsMatrix { get { return true; } }
            public MatrixCMS UserMatrix { get; private set; }
            public bool SetUserGammaRamp(RAMP userRamp, bool SaveToDB) { UserGammaRamp = userRamp; return true; }
            public bool SetUserMatrix(MatrixCMS userMatrix, bool SaveToDB) { UserMatrix = userMatrix; return true; }
        }

        [Fact]
        public void ChoosingAPresetLoadsItsRampAndMatrixIntoThePanel()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                var cms = new PanelCMS();
                var monitor = new ClientPlatform.Windows.Monitor(@"\\.\DISPLAY1", null, true, "", new XML_ClientDBProvier(path)) { CMS = cms };
                IMonitorProfileDBStore preset = monitor.Profiles.Single(p => p.ProfileID == 1);
                Assert.NotSame(preset, monitor.CurrentProfile);
                RAMP calibrated = RAMP.GetDefaultRamp();
                calibrated.Red[255] = 60000;
                cms.SetUserGammaRamp(calibrated, false);
                preset.SaveRamp();
                cms.SetUserGammaRamp(RAMP.GetDefaultRamp(), false);

                monitor.CurrentProfile = preset;

                Assert.Same(preset, monitor.CurrentProfile);
                Assert.Equal(60000, cms.UserGammaRamp.Red[255]);
                Assert.NotNull(cms.UserMatrix);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
