/*
 * Records one auto-calibration run so it can be saved and reloaded. A log is built in one of two
 * ways. From a live CalContext, SetContext captures the options and the meter, source and display
 * responses and stamps the start time. From a deserialized AutoCalLog_XML, every field is copied
 * back and the hardware data is wrapped as ReportHardwareSource. During a run, callers fill in the
 * native readings and points, then call LogFinalStateData to snapshot the display's LUT, CMS and
 * DDC state. GetSaveData stamps the end time and flattens everything back into AutoCalLog_XML, and
 * GetProfileOnlyData reuses that output to build a cube profile with the measured points appended.
 */
using CalAppPlatform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;


namespace Cal.CalIO
{
    /// <summary>
    /// Properties with private setters are written only by the constructors, SetContext,
    /// GetSaveData and LogFinalStateData. The reading and profile properties are public so callers
    /// can fill them during a run.
    /// </summary>
    public class AutoCalLog
    {
        /// <summary>
        /// Taken from the executing assembly for a new log, or from the XML for a restored one.
        /// VirtualLutHasSetFlags compares against it.
        /// </summary>
        public Version CalMAN_Ver { get; private set; }

        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        /// <summary>
        /// Computed from ticks on every read. EndTime is written only by GetSaveData or the XML
        /// constructor. For a log set from a context, EndTime holds its default until GetSaveData
        /// runs, so the span is negative until then.
        /// </summary>
        public TimeSpan RunTime { get { return new TimeSpan(EndTime.Ticks - StartTime.Ticks); } }

        public List<AutoCalLog_Point> CalibrationPoints { get; private set; }

        public IOptions Options { get; private set; }

        /// <summary>
        /// These three are set only by SetContext. A log rebuilt from XML leaves them null, which
        /// is why GetSaveData falls back to the stored MeterProfile.
        /// </summary>
        public MeterHardwareResponse MeterResponse { get; private set; }

        public SourceHardwareResponse SourceResponse { get; private set; }

        public DisplayHardwareResponse DisplayResponse { get; private set; }

        /// <summary>
        /// Generic property views of the hardware. After SetContext they are the three response
        /// objects themselves; after the XML constructor they are ReportHardwareSource wrappers.
        /// </summary>
        public ICalDataSourceProvider MeterData { get; private set; }

        public ICalDataSourceProvider SourceData { get; private set; }

        public ICalDataSourceProvider DisplayData { get; private set; }

        /// <summary>
        /// Filled only from XML. A live log rebuilds the profile from the meter inside GetSaveData.
        /// </summary>
        public MeterProfile_XML_Root MeterProfile { get; private set; }

        /// <summary>
        /// These five snapshots are set by LogFinalStateData or restored from XML, and GetSaveData
        /// copies them unchanged.
        /// </summary>
        public GrayscaleLUT_XML GS_LUT { get; private set; } 

        public CMS_Controls_XML CMS_Settings { get; private set; }

        public VirtualCubeLUT_XML VirtualLUT { get; private set; }

        public CubeLUT_XML HardwareLUT { get; private set; }

        public DDC_XML DDC_Controls { get; private set; }

        public CalGamut NativeGamut { get; set; } // this is the native profile gamut -- always measured from 100,0,0; 0,100,0; 0,0,100; and Y min

        public XYZ MinReading { get; set; } // XYZ values for native Y min

        public XYZ PeakReading { get; set; } // XYZ values for native Y peak white

        public XYZ RedReading { get; set; } // native values for Red full field, but potentially bit shifted, so not necessarily the nativeprimary

        public XYZ GreenReading { get; set; } // native values for Green full field, but potentially bit shifted, so not necessarily the nativeprimary

        public XYZ BlueReading { get; set; } // native values for Blue full field, but potentially bit shifted, so not necessarily the nativeprimary

        public XYZ CyanReading { get; set; } // native values for Cyan full field, but potentially bit shifted, so not necessarily the nativeprimary

        public XYZ MagentaReading { get; set; } // native values for Magenta full field, but potentially bit shifted, so not necessarily the nativeprimary

        public XYZ YellowReading { get; set; } // native values for Yellow full field, but potentially bit shifted, so not necessarily the nativeprimary

        public XML_DataSet_XYZData[] ProfileData { get; set; } // real points measurements

        /// <summary>
        /// Stays null unless a caller or the XML supplies it. GetSaveData copies it as is.
        /// </summary>
        public FourColorReadSet[] DriftTracking { get; set; }

        public bool HasFullProfile { get; set; }

        /// <summary>
        /// Set from the count passed to LogFinalStateData, or restored from XML.
        /// </summary>
        public int TotalReads { get; private set; }

        /// <summary>
        /// Holds the text of the container Type given to the constructor, which is the type's full
        /// name as returned by Type.ToString.
        /// </summary>
        public string AutoCalCommandType { get; private set; }

        /// <summary>
        /// Returns true if the version of CalMAN that made the log is newer than 5.3.5.1559,
        /// when virtual LUT flags were added
        /// </summary>
        public bool VirtualLutHasSetFlags { get { return flagVersion < CalMAN_Ver; } }

        Version flagVersion = new Version ("5.3.5.1559");

        public AutoCalLog ()
        {
            // Every reading starts as NaN, so a colour that was never measured stays distinct from
            // a real zero reading. ProfileData starts as an empty array rather than null.
            MinReading = new XYZ (double.NaN, double.NaN, double.NaN);
            PeakReading = new XYZ (double.NaN, double.NaN, double.NaN);
            RedReading = new XYZ (double.NaN, double.NaN, double.NaN);
            GreenReading = new XYZ (double.NaN, double.NaN, double.NaN);
            BlueReading = new XYZ (double.NaN, double.NaN, double.NaN);
            CyanReading = new XYZ (double.NaN, double.NaN, double.NaN);
            MagentaReading = new XYZ (double.NaN, double.NaN, double.NaN);
            YellowReading = new XYZ (double.NaN, double.NaN, double.NaN);
            ProfileData = new XML_DataSet_XYZData[0];
        }

        /// <summary>
        /// constructor for when the full CalContext is NOT known to the caller
        /// such as sequencing steps and demos that need their own log object
        /// to dump the contents of the command to a log
        /// </summary>
        public AutoCalLog (Type containerType)
            : this ()
        {
            // Sets the points list and the version here. Options and the hardware sources stay
            // null until SetContext runs.
            AutoCalCommandType = containerType.ToString ();
            CalibrationPoints = new List<AutoCalLog_Point> ();
            CalMAN_Ver = Assembly.GetExecutingAssembly ().GetName ().Version;
        }

        public AutoCalLog (CalContext contextData, Type containerType)
            : this (containerType)
        {
            // Chains through the Type constructor first, so the points list and version exist
            // before the context is captured.
            SetContext (contextData);
        }

        public AutoCalLog (AutoCalLog_XML logData)
            : this ()
        {
            AutoCalCommandType = logData.AutoCalCommandType;
            CalMAN_Ver = logData.CalMAN_Ver;
            // On this path MeterResponse and its siblings stay null; only the generic data views
            // are rebuilt.
            MeterData = new ReportHardwareSource (logData.MeterDataSource, ReportHardwareType.Meter);
            SourceData = new ReportHardwareSource (logData.SourceDataSource, ReportHardwareType.Source);
            DisplayData = new ReportHardwareSource (logData.DisplayDataSource, ReportHardwareType.Display);
            // Each native reading is replaced only when its XML node exists. A missing node leaves
            // the NaN default from the parameterless constructor.
            if (logData.NativeGamut != null)
                NativeGamut = new CalGamut (logData.NativeGamut);
            if (logData.PeakMaxY != null)
                PeakReading = new XYZ (logData.PeakMaxY.X, logData.PeakMaxY.Y, logData.PeakMaxY.Z);
            if (logData.NativeMinY != null)
                MinReading = new XYZ (logData.NativeMinY.X, logData.NativeMinY.Y, logData.NativeMinY.Z);
            if (logData.NativeRed != null)
                RedReading = new XYZ (logData.NativeRed.X, logData.NativeRed.Y, logData.NativeRed.Z);
            if (logData.NativeGreen != null)
                GreenReading = new XYZ (logData.NativeGreen.X, logData.NativeGreen.Y, logData.NativeGreen.Z);
            if (logData.NativeBlue != null)
                BlueReading = new XYZ (logData.NativeBlue.X, logData.NativeBlue.Y, logData.NativeBlue.Z);
            if (logData.NativeCyan != null)
                CyanReading = new XYZ (logData.NativeCyan.X, logData.NativeCyan.Y, logData.NativeCyan.Z);
            if (logData.NativeMagenta != null)
                MagentaReading = new XYZ (logData.NativeMagenta.X, logData.NativeMagenta.Y, logData.NativeMagenta.Z);
            if (logData.NativeYellow != null)
                YellowReading = new XYZ (logData.NativeYellow.X, logData.NativeYellow.Y, logData.NativeYellow.Z);
            if (logData.ProfileData != null)
                ProfileData = logData.ProfileData;
            if (logData.DriftTracking != null)
                DriftTracking = logData.DriftTracking;
            // Options are rebuilt into a new OptionsMaster from the serialized context options.
            Options = new OptionsMaster ("Restored Options");
            Options.RestoreSerializedData (logData.ContextOptions);
            StartTime = logData.StartTime;
            EndTime = logData.EndTime;
            MeterProfile = logData.MeterProfile;
            CalibrationPoints = new List<AutoCalLog_Point> ();
            // Each stored point is converted back into an AutoCalLog_Point, keeping the order of
            // the saved array.
            foreach (var point in logData.CalibrationPoints)
                CalibrationPoints.Add (new AutoCalLog_Point (point));

            TotalReads = logData.TotalReads;
            GS_LUT = logData.GS_LUT;
            CMS_Settings = logData.CMS_Settings;
            VirtualLUT = logData.VirtualLUT;
            HardwareLUT = logData.HardwareLUT;
            DDC_Controls = logData.DDC_Controls;
        }

        public void SetContext (CalContext contextData)
        {
            // The start time is stamped here, so a log built with only a Type has no start time
            // until this is called.
            StartTime = DateTime.Now;
            Options = contextData.Options;
            MeterResponse = contextData.MeterResponse;
            // The response is also exposed as the generic data provider that GetSaveData
            // serializes. The same pattern applies to the source and display below.
            MeterData = MeterResponse;
            SourceResponse = contextData.SourceResponse;
            SourceData = SourceResponse;
            DisplayResponse = contextData.DisplayResponse;
            DisplayData = DisplayResponse;
        }

        public AutoCalLog_XML GetSaveData ()
        {
            // Each call restamps EndTime, so calling this twice, or through GetProfileOnlyData,
            // moves the end of the run. Options and the three data sources are dereferenced below,
            // so SetContext or the XML constructor must have run first.
            EndTime = DateTime.Now;
            AutoCalLog_XML saveData = new AutoCalLog_XML ();
            saveData.CalMAN_Ver = CalMAN_Ver;
            saveData.AutoCalCommandType = AutoCalCommandType;
            saveData.CalibrationPoints = (from point in CalibrationPoints
                                     select point.GetSaveData ()).ToArray ();
            saveData.ContextOptions = Options.GetSerializedData ();
            saveData.StartTime = StartTime;
            saveData.EndTime = EndTime;
            saveData.TotalReads = TotalReads;

            saveData.GS_LUT = GS_LUT;
            saveData.CMS_Settings = CMS_Settings;
            saveData.VirtualLUT = VirtualLUT;
            saveData.HardwareLUT = HardwareLUT;
            saveData.DDC_Controls = DDC_Controls;

            // NativeGamut is optional and stays null in the save data when unset. The eight
            // readings are always written, including any that are still NaN.
            if (NativeGamut != null)
                saveData.NativeGamut = NativeGamut.GetXMLData ();
            saveData.NativeMinY = new XML_XYZ
            {
                X = MinReading.X,
                Y = MinReading.Y,
                Z = MinReading.Z
            };
            saveData.PeakMaxY = new XML_XYZ
            {
                X = PeakReading.X,
                Y = PeakReading.Y,
                Z = PeakReading.Z
            };
            saveData.NativeRed = new XML_XYZ
            {
                X = RedReading.X,
                Y = RedReading.Y,
                Z = RedReading.Z
            };
            saveData.NativeGreen = new XML_XYZ
            {
                X = GreenReading.X,
                Y = GreenReading.Y,
                Z = GreenReading.Z
            };
            saveData.NativeBlue = new XML_XYZ
            {
                X = BlueReading.X,
                Y = BlueReading.Y,
                Z = BlueReading.Z
            };
            saveData.NativeCyan = new XML_XYZ
            {
                X = CyanReading.X,
                Y = CyanReading.Y,
                Z = CyanReading.Z
            };
            saveData.NativeMagenta = new XML_XYZ
            {
                X = MagentaReading.X,
                Y = MagentaReading.Y,
                Z = MagentaReading.Z
            };
            saveData.NativeYellow = new XML_XYZ
            {
                X = YellowReading.X,
                Y = YellowReading.Y,
                Z = YellowReading.Z
            };
            saveData.ProfileData = ProfileData;
            saveData.DriftTracking = DriftTracking;
            // Adds each source's properties into the property collections of the new save object.
            SaveDataSource (SourceData, saveData.SourceDataSource);
            SaveDataSource (MeterData, saveData.MeterDataSource);
            SaveDataSource (DisplayData, saveData.DisplayDataSource);
            // A live log re-reads the meter's current settings and profiles. A restored log, whose
            // MeterResponse is null, writes back the profile it was loaded with.
            saveData.MeterProfile = MeterResponse != null ? MeterResponse.Meter.SettingsAndProfiles.GetXMLData () : MeterProfile;
            return saveData;
        }

        public CubeProfile_XML GetProfileOnlyData ()
        {
            // Built from GetSaveData, so this also restamps EndTime.
            CubeProfile_XML ret = new CubeProfile_XML (GetSaveData ());
            var profileData = ret.ProfileData.ToList ();
            foreach (var point in CalibrationPoints)
            {
                // modify profile data to include actual "read" values instead
                // of the target values
                foreach (var loop in point.Loops)
                {
                    // Channels 0, 1 and 2 are taken as red, green and blue. Each start display
                    // percentage is turned into a bit value for the colourspace index.
                    ushort r = ( ushort ) Utility.GetBitFromPercent (loop.Channels[0].StartDisplayValue,
                        true, false);
                    ushort g = ( ushort ) Utility.GetBitFromPercent (loop.Channels[1].StartDisplayValue,
                        true, false);
                    ushort b = ( ushort ) Utility.GetBitFromPercent (loop.Channels[2].StartDisplayValue,
                        true, false);
                    ulong index = Colorspace.EncodeRGB_Index (r, g, b);
                    // Measured points are appended after the existing profile entries. Loops that
                    // share a start colour each add their own entry with the same index.
                    profileData.Add (new XML_DataSet_XYZData
                    {
                        Index = index,
                        IsColorspaceIndex = true,
                        X = loop.Read_X,
                        Y = loop.Read_Y,
                        Z = loop.Read_Z
                    });
                }
            }
            ret.ProfileData = profileData.ToArray ();
            return ret;
        }

        private static void SaveDataSource (ICalDataSourceProvider hadwareData, XML_HardwareDataSource saveData)
        {

            // Every property becomes a key paired with its string value; no keys are filtered out.
            foreach (var key in hadwareData.PropertyNames)
            {
                var node = new XmlKeyValueNode ();
                node.Key = key;
                node.Value = hadwareData.GetPropertyValue (key).ValueAsString;
                saveData.Properties.Add (node);
            }
        }

        internal void LogFinalStateData (CalDisplay display, int totalReads)
        {
            TotalReads = totalReads;
            // Captures the display's final grayscale LUT, CMS controls and DDC values.
            GS_LUT = new GrayscaleLUT_XML (display.ActiveGrayscaleLUT);
            CMS_Settings = new CMS_Controls_XML (display.CMS);
            // VirtualLUT keeps its previous value when the display has no auto-cal points.
            if (display.AutoCalPoints != null)
                VirtualLUT = new VirtualCubeLUT_XML (display.AutoCalPoints);
            // The cast throws InvalidCastException if the display's Cube_LUT is not a
            // CubeLUT_Control.
            HardwareLUT = new CubeLUT_XML (( CubeLUT_Control ) display.Cube_LUT);
            DDC_Controls = new DDC_XML (display);
        }
    }
}
