using System;
using System.IO;
using System.Linq;
using System.Text;
using Cal.CalIO;
using LansaVex;
using XmlDB;
using CalAppPlatform;
using ClientPlatform;
using Xunit;

namespace CalTests
{
    public partial class WorkstationTests
    {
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
            public string UniqueName { get { return Name; } }
            public System.Drawing.Rectangle MonitorBounds { get { return System.Drawing.Rectangle.Empty; } }
            public uint BacklightMinutes { get { return 0; } }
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

        [Fact]
        public void FactoryRecordShorterThanItsSizeIsRefused()
        {
            byte[] bytes = FactoryRecord().GetBytes();
            Assert.Throws<ArgumentOutOfRangeException>(() => new FactoryCalData(bytes.Take(bytes.Length - 1).ToArray()));
        }

        [Fact]
        public void IntentSetsTargetsAndGammaOnlyForPlainGammaCurves()
        {
            XML_CalibrationSet preset = XML_MonitorDBStore.CreateDefaultPresets(300, 100).Single(p => p.ProfileID == 1);
            preset.Gamma = 2.4;

            preset.SetTargetByIntent(CalibrationIntent.sRGB_Gamma22);
            Assert.Equal(GammaFormulas.StudioRGB, preset.EOTF);
            Assert.Equal(2.4, preset.Gamma);

            preset.SetTargetByIntent(CalibrationIntent.DCP_Gamma26);
            Assert.Equal(WhitePointTargets.D_Cinema, preset.White.WhitePoint);
            Assert.Equal(2.6, preset.Gamma);
            Assert.Equal(CalibrationIntent.DCP_Gamma26, preset.Intent);
        }

        [Fact]
        public void PanelGamma18IntentTargetsA18PowerCurve()
        {
            XML_CalibrationSet preset = XML_MonitorDBStore.CreateDefaultPresets(300, 100).Single(p => p.ProfileID == 1);

            preset.SetTargetByIntent(CalibrationIntent.Panel_Gamma18);
            Assert.Equal(GammaFormulas.PowerFunction, preset.EOTF);
            Assert.Equal(1.8, preset.Gamma);
        }
    }
}
