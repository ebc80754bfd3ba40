using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Cal.CalIO;
using CalMAN_Workflow;
using CalWinCOM;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalTests
{
    public class Cal010DataTests
    {
        [Fact]
        public void DolbyExtensionBlock_HeaderCarriesPayloadLengthAndLevel()
        {
            var level1 = new DV_Metadata_Ext_level_1 { min_PQ_hi = 0x01, min_PQ_lo = 0x02, max_PQ_hi = 0x0E, max_PQ_lo = 0x71 };
            var block = new dm_metadata_ext_s();
            block.SetData(level1);

            Assert.Equal(new byte[] { 0, 0, 0, 6, 1, 0x01, 0x02, 0x0E, 0x71, 0, 0 }, block.GetBytes());

            block.SetData(new DV_Metadata_Ext_level_2());
            Assert.Equal(2, block.ext_block_level);
            Assert.Equal(14, block.ext_block_length_byte0);
        }

        [Fact]
        public void LevelFamily_XmlRoundTrip_KeepsMasksAndLinksLevelsToFamily()
        {
            var mask = new BitArray(1024);
            mask[64] = true;
            mask[940] = true;
            var family = new CalLevelsFamily { Name = "Two point", Key = "2_Point", IsTwoPointBalance = true };
            family.currentLevels = new[] { new CalLevels { BitDepth = 10, IsVideo = true, PatternMask = mask } };

            var serializer = new XmlSerializer(typeof(CalLevelsFamily));
            var writer = new StringWriter();
            serializer.Serialize(writer, family);
            var restored = (CalLevelsFamily)serializer.Deserialize(new StringReader(writer.ToString()));

            var level = restored.currentLevels.Single();
            Assert.Same(restored, level.LevelFamily);
            Assert.Equal(1024, level.PatternMask.Length);
            Assert.Equal(new[] { 64, 940 }, Enumerable.Range(0, 1024).Where(bit => level.PatternMask[bit]));
            Assert.True(level.IsVideo);
        }
            [Fact]
        public void PrimarySet_XmlRoundTrip_RestoresTheSharedStandardSet()
        {
            var serializer = new XmlSerializer(typeof(GamutPrimarySet_XML));
            var writer = new StringWriter();
            serializer.Serialize(writer, GamutPrimarySet.DCI_P3.GetXML());
            var restored = (GamutPrimarySet_XML)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Same(GamutPrimarySet.DCI_P3, GamutPrimarySet.GetResoteredGamutSet(restored));
            Assert.Same(GamutPrimarySet.Rec709_sRGB, GamutPrimarySet.GetResoteredGamutSet(null));
            Assert.Same(GamutPrimarySet.Custom, GamutPrimarySet.GetGamutPrimaries(CalAppPlatform.GamutPrimaryTypes.Custom));
        }

        class Reading : INotifyPropertyChanged
        {
            double _Value;
            public event PropertyChangedEventHandler PropertyChanged;
            public double Value { get { return _Value; } set { _Value = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value))); } }
            public double Fixed { get { return 1.0; } }
        }

        [Fact]
        public void BoundNumericField_ShowsRoundedValue_FollowsSource_WritesParsedText()
        {
            var source = new Reading { Value = 1.23456 };
            var field = new BoundDoubleFieldValue(source, typeof(Reading).GetProperty(nameof(Reading.Value))) { Precision = 2 };
            int changes = 0;
            field.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(IFieldValue.ValueAsString)) changes++; };

            Assert.Equal("1.23", field.ValueAsString);
            source.Value = 2.5;
            Assert.Equal(1, changes);
            field.ValueAsString = "3.75";
            Assert.Equal(3.75, source.Value);
            field.ValueAsString = "not a number";
            Assert.Equal(3.75, source.Value);

            var readOnly = new BoundDoubleFieldValue(source, typeof(Reading).GetProperty(nameof(Reading.Fixed)));
            Assert.True(readOnly.ReadOnly);
        }

        [Fact]
        public void GrayscaleDataExportsToCsvJsonAndXmlAndReadsBack()
        {
            Bootstrapper engine = new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            Func<GrayScaleDataSet> newData = () =>
            {
                CalContext context = engine.GetNewContextManager(null).GetNewContext(new OptionsMaster("test"));
                context.Options.SelectedGrayscaleLevels = context.Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "10_Point");
                return context.Data.GrayScaleData;
            };
            GrayScaleDataSet data = newData();
            data.Measurements.SetXYZfromPatternIndex(126, 20.9, 22, 23.96);
            data.Measurements.SetXYZfromPatternIndex(235, 95.05, 100, 108.9);
            Func<DataExportFormat, string> export = format =>
            {
                var options = new BaseCalDataExportOptions(format) { Properties = new[] { "X", "Y" }.Select(typeof(MeasureDataPoint).GetProperty).ToArray(), ShowDataHeaders = true };
                ICalDataExportOptions chosen = format == DataExportFormat.CSV ? new CSV_ExportOptions(options) { FeildSeperator = "\t", ShowRunTypeHeaders = true } : (ICalDataExportOptions)options;
                return Encoding.UTF8.GetString(DataFormatterFactory.GetExportFormatter(chosen).GetSaveData(new CalDataSet[] { data }, null));
            };

            string[] csv = export(DataExportFormat.CSV).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "GrayScale", "X\tY", "20.9\t22", "95.05\t100" }, new[] { csv[0], csv[1], csv[7], csv[12] });
            JToken json = JArray.Parse(export(DataExportFormat.JSON))[0];
            Assert.Equal(22, (double)json["Rows"][6][1]);

            var serializer = new XmlSerializer(typeof(XML_CalDataSet));
            var xml = new StringWriter();
            serializer.Serialize(xml, data.GetSerializedData());
            GrayScaleDataSet restored = newData();
            Assert.True(restored.RestoreSerializedData((XML_CalDataSet)serializer.Deserialize(new StringReader(xml.ToString()))));
            Assert.Equal(new[] { 22.0, 100.0 }, restored.Measurements.Where(point => point.IsSet).Select(point => point.Y));
        }

        [Fact]
        public void RestoredAutoCalLogSavesAgainWithItsHardwareData()
        {
            new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            var saved = new AutoCalLog_XML();
            saved.MeterDataSource.Properties.Add(new Valmenex.LorneBex.XmlKeyValueNode("Model", "i1"));
            AutoCalLog_XML again = new AutoCalLog(saved).GetSaveData();
            Assert.Equal("i1", again.MeterDataSource.Properties.Single(node => node.Key == "Model").Value);
        }

        [Fact]
        public void UniformityRebuildKeepsMeasurementsOnTheCursorZone()
        {
            Bootstrapper engine = new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            CalContext context = engine.GetNewContextManager(null).GetNewContext(new OptionsMaster("test"));
            context.Options.UniformityRows = 3;
            context.Options.UniformityColumns = 3;
            UniformityDataSet data = context.Data.UniformityData;
            data.CurrentRow = 1;
            data.CurrentCol = 2;

            context.Options.UniformityColumns = 5;

            var zone = (UniformityCollection)data.Measurements;
            Assert.Equal(new[] { 1, 2 }, new[] { zone.Row, zone.Col });
        }

        [Fact]
        public void EcdisExportWritesDayDuskAndNightTablesFromThePalette()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
            File.WriteAllLines(Path.Combine(config, "ECDIS_Colors.csv"), new[] { "Day", "Dusk", "Night" }.SelectMany(table =>
                Enumerable.Range(0, 25).Select(i => table + ",Grey" + i + " step,0.3127,0.3290," + (i / 24.0).ToString(System.Globalization.CultureInfo.InvariantCulture))));
            var options = new OptionsMaster("test");

            string[] lines = ECDIS_Export.GetECDIS_File(CalGamut.GetD65(), options.GammaController, 0, 100).Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            int keys = ECDIS_Export.ECDIS_Keys.Count;
            Assert.Equal(new[] { "Table:DAY", "Table:DUSK", "Table:NIGHT" }, new[] { lines[0], lines[keys + 2], lines[2 * keys + 4] });
            Assert.Equal("CHRED;grey24;0.31;0.33;1;255;255;255;", lines.First(line => line.StartsWith("CHRED")));
            Assert.Equal("SNDG2;grey0;0.31;0.33;0;0;0;0;", lines.First(line => line.StartsWith("SNDG2")));
        }

        [Fact]
        public void UnalignedGrayscaleOnWhiteAloneCompletesOnceWhiteIsDone()
        {
            Bootstrapper engine = new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            CalContext context = engine.GetNewContextManager(null).GetNewContext(new OptionsMaster("test"));
            context.Options.SelectedGrayscaleLevels = context.Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "White_Only");
            context.Data.GrayScaleData.Measurements.SetXYZfromPatternIndex(235, 95.05, 100, 108.9);
            var calibration = new GrayscaleFull_UnAligned_Cal(context.DisplayResponse, context.Data.GrayScaleData, context.Options, 1.0, DeltaEFormulas.de_ITP);

            for (int loop = 0; loop < 10 && !calibration.Completed; loop++)
            {
                calibration.SetMeasuredState(context.Display);
            }
            Assert.True(calibration.Completed);
        }

        [Fact]
        public void GrayscaleLevelCommandWorksOnItsOwnLevel()
        {
            Bootstrapper engine = new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            CalContext context = engine.GetNewContextManager(null).GetNewContext(new OptionsMaster("test"));
            context.Options.SelectedGrayscaleLevels = context.Options.AvailableGrayscaleLevels.First(levels => levels.LevelFamily.Key == "10_Point");
            IGrayscaleSingleComponent point = context.DisplayResponse.GetGSAdjustment(context.Data.GrayScaleData, 126, double.NaN, LuminanceTypes.All, context.Options, 1.0, DeltaEFormulas.de_ITP, null, false);

            Assert.Equal(126, new SetGrayscaleIOCommand(point).Level);
        }

        [Fact]
        public void HistoryWithNoReadingsHasNoCurrentReading()
        {
            Bootstrapper engine = new Bootstrapper(new WinCOM_Bootstrapper(new LoaderInfo("Loader.ccfx"), "tester", DateTime.Now), null);
            HistoryDataSet history = engine.GetNewContextManager(null).GetNewContext(new OptionsMaster("test")).Data.HistoryData;

            Assert.Null(history.MeasurementsSingle.Single());
        }
    }
}
