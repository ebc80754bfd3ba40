/*
 * Keeps a CCDPacket of calibrated control data for up to seven display modes and renders each mode
 * as three text tables in a 7×3 grid. The constructor maps each grid cell to a ModeN_ string
 * property found by reflection. GetPropertyValue hands out bindings to those properties.
 * Populating, clearing and loading all end in UpdateDisplayControls, which rebuilds the affected
 * cells and raises PropertyChanged for each one. Saving writes indented JSON encrypted through the
 * bootstrapper's loader, and loading accepts that form or plain JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Cal.CalIO
{
    public class CalibratedControlsData : INotifyPropertyChanged, ICalDataSourceProvider
    {
        /// <summary>
        /// These three values are passed together to the loader's EncryptObject and DecryptObject.
        /// The signature's length also sets how many leading bytes LoadCCDData checks to decide
        /// whether a file is encrypted.
        /// </summary>
        private const string CCD_CRYPT_PASS = "<CCD_CRYPT_PASS>";
        private const string CCD_CRYPT_SIG  = "<CCDSIG>";
        private const string CCD_CRYPT_KEY  = "<CCD_CRYPT_KEY>";

        /// <summary>
        /// Controls whose keys are listed here are left out of the display controls table, even
        /// when they are enabled and of a visible type.
        /// </summary>
        private static readonly string[] DisplayControlsHideList = new string[]
        {
            "32_CAL",
            "34_HDR"
        };

        /// <summary>
        /// MODES_COUNT times TABS_COUNT gives the 21 entries of PropertyNames. PropertyNames
        /// hard-codes 3 entries per mode, so TABS_COUNT must stay 3.
        /// </summary>
        private const int MODES_COUNT = 7;
        private const int TABS_COUNT = 3;

        /// <summary>
        /// Built on the first read of PropertyNames and reused afterwards.
        /// </summary>
        private string[] propertyNames;

        /// <summary>
        /// Indexed [mode, tab], where tab 0 is display controls, 1 is RGB adjust and 2 is gamut
        /// adjustments. The names grid holds short property names such as "Mode2_RGBAdjust". The
        /// text grid holds the rendered tables and starts empty.
        /// </summary>
        private string[,] modes_PropertyNames;
        private string[,] modes_DisplayText;
        /// <summary>
        /// Keyed by the short property name; GetPropertyValue looks names up here to bind a field
        /// to the matching property.
        /// </summary>
        private Dictionary<string, PropertyInfo> modes_PropertyInfos;

        /// <summary>
        /// Replaced by a new instance in ClearCCDData() with no mode and in LoadCCDData. References
        /// taken earlier from the CCDPacket property then still point at the previous instance.
        /// </summary>
        private CCDPacket ccdPacket;

        public event PropertyChangedEventHandler PropertyChanged;

        public CalibratedControlsData()
        {
            ccdPacket = new CCDPacket();

            var propertyInfos = typeof(CalibratedControlsData).GetProperties();
            modes_PropertyNames = new string[MODES_COUNT, TABS_COUNT];
            modes_DisplayText = new string[MODES_COUNT, TABS_COUNT];
            modes_PropertyInfos = new Dictionary<string, PropertyInfo>();
            for (int modeID = 0; modeID < MODES_COUNT; ++modeID)
            {
                for (int tabID = 0; tabID < TABS_COUNT; ++tabID)
                {
                    // Flattens the grid into PropertyNames order. For mode 2, tab 1, i = 2 * 3 + 1
                    // = 7, which is "CalibratedControlsData_Mode2_RGBAdjust".
                    var i = modeID * TABS_COUNT + tabID;
                    var propertyName = PropertyNames[i];
                    // Drops everything up to and including the first underscore, so
                    // "CalibratedControlsData_Mode2_RGBAdjust" becomes "Mode2_RGBAdjust", the name
                    // of a property below.
                    propertyName = propertyName.Substring(propertyName.IndexOf("_") + 1);
                    modes_PropertyNames[modeID, tabID] = propertyName;
                    modes_DisplayText[modeID, tabID] = string.Empty;
                    // First throws InvalidOperationException if no public property has that name,
                    // so every generated name needs a matching ModeN_ property. Add likewise
                    // throws on a repeated name.
                    var propertyInfo = propertyInfos.First(prop => prop.Name == propertyName);
                    modes_PropertyInfos.Add(propertyName, propertyInfo);
                }
            }
        }

        public string[] PropertyNames
        {
            get
            {
                if (propertyNames == null)
                {
                    // Within each mode the order is display, RGB adjust, gamut, matching the tab
                    // indexes 0, 1 and 2 used everywhere else.
                    propertyNames = new string[MODES_COUNT * 3];
                    for (int modeID = 0; modeID < MODES_COUNT; ++modeID)
                    {
                        var propNameMode_display  = string.Format("CalibratedControlsData_Mode{0}_DisplayControls", modeID);
                        var propNameMode_gamma    = string.Format("CalibratedControlsData_Mode{0}_RGBAdjust", modeID);
                        var propNameMode_gamut    = string.Format("CalibratedControlsData_Mode{0}_GamutAdjustments", modeID);
                        propertyNames[modeID * 3 + 0] = propNameMode_display;
                        propertyNames[modeID * 3 + 1] = propNameMode_gamma;
                        propertyNames[modeID * 3 + 2] = propNameMode_gamut;
                    }
                }
                return propertyNames;
            }
        }

        /// <summary>
        /// Each of the 21 ModeN_ properties returns the cell [mode, tab] of modes_DisplayText.
        /// Their names must equal the PropertyNames entries with the prefix stripped, or the
        /// constructor fails.
        /// </summary>
        public string Mode0_DisplayControls
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[0, 0];
            }
        }

        public string Mode0_RGBAdjust
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[0, 1];
            }
        }

        public string Mode0_GamutAdjustments
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[0, 2];
            }
        }

        public string Mode1_DisplayControls
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[1, 0];
            }
        }

        public string Mode1_RGBAdjust
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[1, 1];
            }
        }

        public string Mode1_GamutAdjustments
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[1, 2];
            }
        }

        public string Mode2_DisplayControls
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[2, 0];
            }
        }

        public string Mode2_RGBAdjust
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[2, 1];
            }
        }

        public string Mode2_GamutAdjustments
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[2, 2];
            }
        }

        public string Mode3_DisplayControls
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[3, 0];
            }
        }

        public string Mode3_RGBAdjust
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[3, 1];
            }
        }

        public string Mode3_GamutAdjustments
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[3, 2];
            }
        }

        public string Mode4_DisplayControls
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[4, 0];
            }
        }

        public string Mode4_RGBAdjust
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[4, 1];
            }
        }

        public string Mode4_GamutAdjustments
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[4, 2];
            }
        }

        public string Mode5_DisplayControls
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[5, 0];
            }
        }

        public string Mode5_RGBAdjust
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[5, 1];
            }
        }

        public string Mode5_GamutAdjustments
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[5, 2];
            }
        }

        public string Mode6_DisplayControls
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[6, 0];
            }
        }

        public string Mode6_RGBAdjust
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[6, 1];
            }
        }

        public string Mode6_GamutAdjustments
        {
            get
            {
                if (modes_DisplayText == null) { return string.Empty; }
                return modes_DisplayText[6, 2];
            }
        }

        public CCDPacket CCDPacket
        {
            get
            {
                return ccdPacket;
            }
        }

        /// <summary>
        /// Sets the GUID and display ID in the packet header. ClearCCDData() with no mode replaces
        /// the packet with a new one and does not copy them over.
        /// </summary>
        public void SetCCDDataHeader(string guid, int displayID)
        {
            ccdPacket.SetGUID(guid);
            ccdPacket.SetDisplayID(displayID);
        }

        public string GetCCDDataGUID()
        {
            return ccdPacket.GUID;
        }

        public int GetCCDDataDisplayID()
        {
            return ccdPacket.DisplayID;
        }

        public bool PopulateCCDModeData(DisplayHardwareResponse hardware, IOptions options, int modeID, string modeName)
        {
            // The upper bound 7 equals MODES_COUNT. Invalid input returns false and leaves the
            // packet unchanged.
            if (hardware == null || hardware.Display == null || options == null || modeID < 0 || modeID >= 7)
            {
                return false;
            }

            ccdPacket.AddModeData(hardware, options, modeID, modeName);
            // Refreshes only this mode's three cells and their notifications.
            UpdateDisplayControls(modeID);

            return true;
        }

        public bool ClearCCDData(int modeID = -1)
        {
            // A negative mode, which is the default, discards the whole packet and refreshes all
            // seven modes through UpdateDisplayControls(-1). A mode from 0 to 6 removes that one
            // mode. A mode of 7 or above returns false with nothing changed.
            if (modeID < 0)
            {
                ccdPacket = new CCDPacket();
            }
            else if (modeID >= 0 && modeID < 7)
            {
                ccdPacket.DeleteModeData(modeID);
            }
            else
            {
                return false;
            }

            UpdateDisplayControls(modeID);

            return true;
        }

        public void SaveCCDData(string filePath)
        {
            // The version is stamped before serializing so the written JSON carries it.
            // LoadCCDData rejects packets whose version IsVersionSupported refuses.
            ccdPacket.UpdateVersion();

            // Load uses the same contract resolver, so member handling matches between save and
            // load.
            var settings = new JsonSerializerSettings { ContractResolver = new CalibratedControlsDataContractResolver() };
            var jsonData = JsonConvert.SerializeObject(ccdPacket, Formatting.Indented, settings);
            byte[] data = null;
            data = Bootstrapper.Instance.Loader.EncryptObject(CCD_CRYPT_PASS, CCD_CRYPT_SIG, CCD_CRYPT_KEY, jsonData);

            System.IO.File.WriteAllBytes(filePath, data);
        }

        public void LoadCCDData(string filePath)
        {
            var data = System.IO.File.ReadAllBytes(filePath);

            // Decodes only the first CCD_CRYPT_SIG.Length bytes as UTF-8 and compares them to the
            // signature. A file with any other start is read as plain UTF-8 JSON.
            var isEncrypted = Encoding.UTF8.GetString(data, 0, CCD_CRYPT_SIG.Length).Equals(CCD_CRYPT_SIG);

            var jsonStr = string.Empty;
            if (isEncrypted)
            {
                jsonStr = Bootstrapper.Instance.Loader.DecryptObject(CCD_CRYPT_PASS, CCD_CRYPT_SIG, CCD_CRYPT_KEY, data);
            }
            else
            {
                jsonStr = Encoding.UTF8.GetString(data);
            }

            var settings = new JsonSerializerSettings { ContractResolver = new CalibratedControlsDataContractResolver() };
            // Deserializes into a temporary, so an unsupported version throws before the current
            // packet is touched.
            var tmpCCDPacket = JsonConvert.DeserializeObject<CCDPacket>(jsonStr, settings);

            if (!tmpCCDPacket.IsVersionSupported())
            {
                throw new Exception("The version of the Calibrated Controls Data Packet is not supported.");
            }

            tmpCCDPacket.LoadInitialize();
            // The new packet replaces the old one only after LoadInitialize, and then all modes
            // are refreshed.
            ccdPacket = tmpCCDPacket;
            UpdateDisplayControls();
        }

        public IFieldValue GetPropertyValue(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return new StringFieldValue(string.Empty);
            }
            // Strips the prefix as the constructor does, so
            // "CalibratedControlsData_Mode0_DisplayControls" is looked up as
            // "Mode0_DisplayControls". A name missing from the map makes the indexer throw
            // KeyNotFoundException.
            propertyName = propertyName.Substring(propertyName.IndexOf("_") + 1);
            var prop = modes_PropertyInfos[propertyName];
            if (prop != null)
            {
                // The bound value reads the named property from this object. The "Monospaced"
                // formatter matches the space-padded columns built by GetTableText.
                return new BoundStringFieldValue(this, prop) { Formatter = "Monospaced" };
            }
            else
            {
                return new StringFieldValue(string.Empty);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void UpdateDisplayControls(int modeID = -1)
        {
            for (int i = 0; i < MODES_COUNT; ++i)
            {
                // A modeID below zero refreshes every mode; otherwise only the matching mode is
                // refreshed, so a value of 7 or more refreshes nothing.
                if (modeID < 0 || modeID == i)
                {
                    for (int t = 0; t < TABS_COUNT; ++t)
                    {
                        var str = GetModePacketDisplayString(i, t);
                        modes_DisplayText[i, t] = str;
                        var name = modes_PropertyNames[i, t];
                        // Raises the short name, such as "Mode4_GamutAdjustments", which is the
                        // property's real name, so bindings to it re-read the new text.
                        OnPropertyChanged(name);
                    }
                }
            }
        }

        private string GetModePacketDisplayString(int modeID, int tabID)
        {
            // A mode with no data renders as empty text in all three tabs.
            if (!ccdPacket.ModeData.ContainsKey(modeID))
            {
                return string.Empty;
            }
            var data = ccdPacket.ModeData[modeID];

            var str = string.Empty;
            // A tab index outside 0 to 2 leaves the text empty.
            switch (tabID)
            {
                case 0: str = GetDisplayControlsDisplayString(data); break;
                case 1: str = GetRgbAdjustDisplayString(data); break;
                case 2: str = GetGamutAdjustmentsDisplayString(data); break;
            }

            return str;
        }

        private static bool ShouldShowControl(CCDDynamicControl control)
        {
            // A control is shown only when it is enabled, is not a button, blank or hidden type,
            // and its key is not in DisplayControlsHideList.
            if (control.Type != CCDDisplayControlTypes.Button &&
                control.Type != CCDDisplayControlTypes.Blank &&
                control.Type != CCDDisplayControlTypes.Hidden &&
                control.IsEnabled)
            {
                if (Array.Exists(DisplayControlsHideList, c => c == control.Key)) { return false; }
                return true;
            }
            return false;
        }

        private static string GetDisplayControlsDisplayString(CCDModeData data)
        {
            var rows = 0;
            // The first pass only counts visible controls to size the table. The second pass must
            // use the same filter, or rows would be left null or the index would run past the end.
            data.AvailableControls.ForEach((control) => { if (ShouldShowControl(control)) { ++rows; } });

            var headers = new string[] { "CONTROL", "VALUE" };
            var table = new string[rows, headers.Length];
            var index = 0;
            data.AvailableControls.ForEach((control) =>
            {
                if (ShouldShowControl(control))
                {
                    table[index, 0] = control.DisplayName;
                    table[index, 1] = control.TextValue;
                    ++index;
                }
            });

            var builder = new StringBuilder();
            var tableStr = GetTableText(headers, table);
            builder.Append("DISPLAY CONTROLS");
            builder.Append(Environment.NewLine);
            builder.Append(Environment.NewLine);
            builder.Append(tableStr);
            // Trim removes the table's trailing newline. With no visible controls the result is
            // just the heading.
            return builder.ToString().Trim();
        }

        private static string GetRgbAdjustDisplayString(CCDModeData data)
        {
            string[] headers = null;
            var rows = data.LUT.Count;
            // The columns follow the two luma flags. Both set gives LEVEL and LUMA. Luma-only
            // alone gives just LEVEL. Luma-active alone gives LEVEL, RED, GREEN, BLUE and LUMA.
            // Neither gives LEVEL plus the three colors.
            if (data.IsLumaOnly && data.IsLumaActive)
            {
                headers = new string[] { "LEVEL", "LUMA" };
            }
            else if (data.IsLumaOnly)
            {
                headers = new string[] { "LEVEL" };
            }
            else if (data.IsLumaActive)
            {
                headers = new string[] { "LEVEL", "RED", "GREEN", "BLUE", "LUMA" };
            }
            else
            {
                headers = new string[] { "LEVEL", "RED", "GREEN", "BLUE" };
            }
            // One row per LUT entry, in the order in which LUT.Values enumerates them.
            var table = new string[rows, headers.Length];
            var index = 0;
            Utility.ForEach(data.LUT.Values, (CCDLUTPoint lut) =>
            {
                // Each branch mirrors the header choice above and must fill every column, because
                // GetTableText reads the Length of every cell.
                if (data.IsLumaOnly && data.IsLumaActive)
                {
                    table[index, 0] = lut.BitLevelString;
                    table[index, 1] = lut.LumaString;
                }
                else if (data.IsLumaOnly)
                {
                    table[index, 0] = lut.BitLevelString;
                }
                else if (data.IsLumaActive)
                {
                    table[index, 0] = lut.BitLevelString;
                    table[index, 1] = lut.RedString;
                    table[index, 2] = lut.GreenString;
                    table[index, 3] = lut.BlueString;
                    table[index, 4] = lut.LumaString;
                }
                else
                {
                    table[index, 0] = lut.BitLevelString;
                    table[index, 1] = lut.RedString;
                    table[index, 2] = lut.GreenString;
                    table[index, 3] = lut.BlueString;
                }
                ++index;
            });

            var builder = new StringBuilder();
            var tableStr = GetTableText(headers, table);
            builder.Append("RGB ADJUST");
            builder.Append(Environment.NewLine);
            builder.Append(Environment.NewLine);
            builder.Append(tableStr);
            return builder.ToString().Trim();
        }

        private static string GetGamutAdjustmentsDisplayString(CCDModeData data)
        {
            string[] headers = null;
            var rows = 0;
            // HS and HSL share the hue, saturation and luminance layout; RGB and Matrix share the
            // red, green and blue layout.
            if (data.CMS_Type == CCDCMSTypes.HS || data.CMS_Type == CCDCMSTypes.HSL)
            {
                headers = new string[] { "COLOR", "HUE", "SATURATION", "LUMINANCE" };
                rows = data.CMS_Controls.Count;
            }
            else if (data.CMS_Type == CCDCMSTypes.RGB || data.CMS_Type == CCDCMSTypes.Matrix)
            {
                headers = new string[] { "COLOR", "RED", "GREEN", "BLUE" };
                rows = data.CMS_Controls.Count;
            }
            else
            {
                // Any other CMS type gets no columns and zero rows. The loop below still visits
                // each control but writes nothing, so the output is just the heading.
                headers = new string[] { };
            }
            var table = new string[rows, headers.Length];
            var index = 0;
            data.CMS_Controls.ForEach((control) =>
            {
                if (data.CMS_Type == CCDCMSTypes.HS || data.CMS_Type == CCDCMSTypes.HSL)
                {
                    table[index, 0] = control.CMS_Color.ToString();
                    table[index, 1] = control.HueString;
                    table[index, 2] = control.SaturationString;
                    table[index, 3] = control.LuminanceString;
                }
                else if (data.CMS_Type == CCDCMSTypes.RGB || data.CMS_Type == CCDCMSTypes.Matrix)
                {
                    table[index, 0] = control.CMS_Color.ToString();
                    table[index, 1] = control.RedString;
                    table[index, 2] = control.GreenString;
                    table[index, 3] = control.BlueString;
                }
                ++index;
            });

            var builder = new StringBuilder();
            var tableStr = GetTableText(headers, table);
            builder.Append("GAMUT ADJUSTMENTS");
            builder.Append(Environment.NewLine);
            builder.Append(Environment.NewLine);
            builder.Append(tableStr);
            return builder.ToString().Trim();
        }

        private static string GetTableText(string[] headers, string[,] table)
        {
            // Widths come from the table's own dimensions, so headers must have at least as many
            // entries as the table has columns.
            var rows = table.GetLength(0);
            var columns = table.GetLength(1);

            // With no rows or no columns nothing is printed, not even the header line.
            if (rows == 0 || columns == 0)
            {
                return string.Empty;
            }

            var columnMaxLength = new int[columns];
            // Each column's width is the longest of its header and its cells. With header
            // "CONTROL" (7 characters) and a cell "Brightness" (10), column 0 becomes 10 wide.
            for (int c = 0; c < columns; ++c)
            {
                columnMaxLength[c] = headers[c].Length;
            }

            for (int r = 0; r < rows; ++r)
            {
                for (int c = 0; c < columns; ++c)
                {
                    if (columnMaxLength[c] < table[r, c].Length)
                    {
                        columnMaxLength[c] = table[r, c].Length;
                    }
                }
            }

            var builder = new StringBuilder();
            for (int c = 0; c < columns; ++c)
            {
                // Every column but the last is padded to its width and followed by five spaces;
                // the last column is written as is, with no trailing padding. In the example
                // above, the header line is "CONTROL", three pad spaces, five separator spaces,
                // then "VALUE".
                if (c < columns - 1)
                {
                    builder.Append(headers[c].PadRight(columnMaxLength[c]));
                    builder.Append("     ");
                }
                else
                {
                    builder.Append(headers[c]);
                }
            }
            builder.Append(Environment.NewLine);
            for (int r = 0; r < rows; ++r)
            {
                for (int c = 0; c < columns; ++c)
                {
                    if (c < columns - 1)
                    {
                        builder.Append(table[r, c].PadRight(columnMaxLength[c]));
                        builder.Append("     ");
                    }
                    else
                    {
                        builder.Append(table[r, c]);
                    }
                }
                // Every row, the last one included, ends in a newline; the callers' Trim removes
                // the final one.
                builder.Append(Environment.NewLine);
            }

            return builder.ToString();
        }
    }
}
