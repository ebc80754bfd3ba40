using System;
using System.IO;
using System.Linq;
using System.Text;
using Cal.CalIO;
using ClientPlatform;
using CalAppPlatform;
using IxnoVel;
using LansaVex;
using XmlDB;
using Xunit;

namespace CalTests
{
    public class WorkstationTests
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
    

        private class PanelMonitor : IMonitor
        {
            public string Name { get { return "Panel"; } }
            public string SerailNumber { get { return "S1"; } }
            public string UniqueIdentifier { get { return "DEL1234_S1"; } }
            public string Manufacturer { get { return "DEL"; } }
            public string FactTargetName { get { return "Venus"; } }
            public bool IsPersistent { get { return true; } }
            public bool IsBuiltIn { get { return true; } }
            public int MonitorID { get { return 0; } }
            public IMonitorProfileDBStore[] Profiles { get { return null; } }
            public IMonitorProfileDBStore CurrentProfile { get; set; }
            public IMonitorCMS CMS { get { return null; } }
            public IMonitorDDC MonitorDDC { get; set; }
        }

        [Fact]
        public void MonitorDatabaseWithPresetsSavesAndLoadsBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                int id;
                var store = new XML_MonitorDBStore(new XML_ClientDBProvier(path), new PanelMonitor(), out id);
                Assert.Equal(new[] { 2, 1, 3, 4, 5, 6 }, store.Profiles.Select(p => p.ProfileID));
                Assert.Equal(4, store.CurrentProfile.ProfileID);

                var reloaded = new XML_ClientDBProvier(path);
                var monitor = reloaded.CalibrationDB.Monitors.Single();
                Assert.Equal("DEL1234_S1", monitor.UniqueIdentifier);
                var presets = monitor.CalibrationPresets;
                Assert.Equal(6, presets.Count);
                var p3 = presets.Single(p => p.ProfileID == 4);
                Assert.Equal(WhitePointTargets.D65, p3.White.WhitePoint);
                Assert.Equal(500, p3.TargetNits);
                Assert.Equal(GammaFormulas.DICOM, presets.Single(p => p.ProfileID == 6).EOTF);
                Assert.Equal(65535, p3.PostRamp.Red[255]);
                Assert.Equal(1.0, p3.Matrix.Matrix[1, 1]);
                Assert.Equal("acsp", Encoding.ASCII.GetString(p3.ICC_Data, 36, 4));

                int sameId;
                var again = new XML_MonitorDBStore(reloaded, new PanelMonitor(), out sameId);
                Assert.Equal(id, sameId);
                Assert.Single(reloaded.CalibrationDB.Monitors);
            }
            finally
            {
                File.Delete(path);
            }
        }
    

        private static FactoryCalData FactoryRecord()
        {
            var data = new FactoryCalData
            {
                DC_Signature = DCSignatures.A,
                DC_DataStructVersion = DataStructureVersions.Version3Revision0,
                PanelSerial = "PNL0042",
                Vendor = MeterVendors.XRite,
                DeviceID = DeviceIDs.D3_OEM,
                MeterSerial = 123456,
                CalibrationDate = new DateTime(2024, 5, 6, 7, 8, 0),
                StationID = 3,
            };
            int whiteGroups = VersionDataPoints.GetBackLightWRGBCount(data.DC_DataStructVersion);
            for (int i = 0; i <= whiteGroups; i++)
                data.BacklightLevels.Add((byte)(60 + 60 * i));
            int count = whiteGroups * 4 + 1 + (VersionDataPoints.GetLevelsArrayVerion(data.DC_DataStructVersion).Length - 1) * 4;
            for (int k = 0; k < count; k++)
                data.Measurements.Add(new Facotry_xyY_Measurement { x = 0.30 + k * 0.001, y = 0.32, Y = 100 + k });
            return data;
        }

        [Fact]
        public void FactoryRecordRoundTripsWithItsChecksum()
        {
            FactoryCalData data = FactoryRecord();
            byte[] bytes = data.GetBytes();

            var read = new FactoryCalData((byte[])bytes.Clone());
            Assert.Equal("PNL0042", read.PanelSerial);
            Assert.Equal(MeterVendors.XRite, read.Vendor);
            Assert.Equal(123456u, read.MeterSerial);
            Assert.Equal(data.CalibrationDate, read.CalibrationDate);
            Assert.Equal(data.BacklightLevels, read.BacklightLevels);
            Assert.Equal(data.Measurements.Count, read.Measurements.Count);
            Assert.Equal(0.305, read.Measurements[5].x, 4);
            Assert.Equal(105, read.Measurements[5].Y, 1);
            // Index 1 is red at the first backlight level.
            Assert.Equal(new ushort[] { 255, 0, 0 }, new[] { read.Measurements[1].RedIndex, read.Measurements[1].GreenIndex, read.Measurements[1].BlueIndex });
            Assert.Equal((byte)60, read.Measurements[1].BacklightLevel);

            bytes[70] ^= 0x5A;
            Assert.Throws<ArgumentOutOfRangeException>(() => new FactoryCalData(bytes));
        }

        private class Backlight : IMonitorDDC
        {
            public bool DDC_Supported { get { return true; } }
            public int BacklightKey { get { return (int)DefinedCaps.Backlight; } }
            public bool GetLLCapVals(byte cap, ref ushort minVal, ref ushort maxVal, ref ushort current, ref ushort inc, ref ushort defaultVal) { return false; }
            public bool SetCapVal(byte cap, ushort value) { return false; }
        }

        /// <summary>
        /// A record measured from a gamma 2.2 sRGB-primaries panel whose white rises 2 nits per
        /// backlight step.
        /// </summary>
        private static FactoryCalData ModelPanelRecord()
        {
            FactoryCalData data = FactoryRecord();
            double[][] xy = { new[] { 0.3127, 0.3290 }, new[] { 0.64, 0.33 }, new[] { 0.30, 0.60 }, new[] { 0.15, 0.06 } };
            double[] share = { 1, 0.2126, 0.7152, 0.0722 };
            int groups = VersionDataPoints.GetBackLightWRGBCount(data.DC_DataStructVersion);
            ushort[] levels = VersionDataPoints.GetLevelsArrayVerion(data.DC_DataStructVersion);
            Func<int, int, double, Facotry_xyY_Measurement> m = (c, bl, f) => new Facotry_xyY_Measurement { x = xy[c][0], y = xy[c][1], Y = 2 * bl * share[c] * f + (c == 0 ? 0.2 : 0.05) };
            data.Measurements.Clear();
            for (int i = 0; i < groups; i++)
                for (int c = 0; c < 4; c++)
                    data.Measurements.Add(m(c, data.BacklightLevels[i], 1));
            data.Measurements.Add(m(0, data.BacklightLevels[groups], 0));
            for (int i = 1; i < levels.Length; i++)
                for (int c = 0; c < 4; c++)
                    data.Measurements.Add(m(c, data.BacklightLevels[groups], Math.Pow(levels[i] / 255.0, 2.2)));
            return new FactoryCalData(data.GetBytes());
        }

        [Fact]
        public void PresetRampAndMatrixDeriveFromFactoryData()
        {
            var presets = XML_MonitorDBStore.CreateDefaultPresets(300, 100);
            double peak;
            DCD_To_Preset.SetPresetColorimetery(new PanelMonitor { MonitorDDC = new Backlight() }, ModelPanelRecord(), presets, out peak);

            XML_CalibrationSet srgb = presets.Single(p => p.ProfileID == 1);
            Assert.True(srgb.DDC_Controls[(int)DefinedCaps.Backlight] > 0);
            ushort[] red = srgb.PostRamp.Red;
            Assert.True(red.Zip(red.Skip(1), (a, b) => a <= b).All(ok => ok));
            Assert.NotEqual(RAMP.GetDefaultRamp(), srgb.PostRamp);
            Assert.NotEqual(1.0, srgb.Matrix.Matrix[1, 1]);
            Assert.Equal(1.0, presets.Single(p => p.ProfileID == 5).Matrix.Matrix[0, 0]);
            Assert.Equal("acsp", Encoding.ASCII.GetString(srgb.ICC_Data, 36, 4));
            Assert.True(peak > 0);
        }

        [Fact]
        public void FactoryRecordWithWrongBacklightCountIsRefused()
        {
            FactoryCalData data = FactoryRecord();
            data.BacklightLevels.RemoveAt(0);
            Assert.Throws<ArgumentException>(() => new FactoryCalData(data.GetBytes()));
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
    }
}
