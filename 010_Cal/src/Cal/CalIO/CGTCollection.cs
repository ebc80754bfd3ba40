/*
 * Builds the list of measurement points for a patch set read from a CSV file. The COM color
 * library turns the CSV into an MDFF file in the temp folder, which is loaded as color
 * definitions. Each definition is turned into RGB levels and added as one point, and points with
 * the same levels are skipped. If nothing is added, a single white point is used instead. The
 * constructor fills in a default CSV path before the first build, and changes to bit depth, video
 * levels or the CSV path rebuild the list.
 */
#region Using directives

using CalAppPlatform;
using CalWinCOM;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;

#endregion

namespace Cal.CalIO {
    public class CGTCollection : MeasureCollection {
        /// <summary>
        /// Options source; it is also cast to CalContext or ReportContext to reach the COM library,
        /// and to CalContext alone for the randomize setting.
        /// </summary>
        IOptionsProvider iop = null;

        public override PropertyInfo[] ColorspaceProperties {
            get {
                return MeasureDataPoint.ColorspaceProperties;
            }
        }

        /// <summary>
        /// If no CGT_Patchset_CSV is set, the path is built as the directory of the displays XML
        /// file plus the configured Lighting_LUT patch-set name plus ".csv".
        /// </summary>
        internal CGTCollection(IColorspace theColorspace, IOptionsProvider calContext)
            : base(theColorspace, typeof(MeasureDataPoint), true) {
            this.iop = calContext;
            //If we don't have CGT_Patchset_CSV
            if (string.IsNullOrEmpty(this.iop.Options.CGT_Patchset_CSV)) {
                ConfigurationManager cfgMgr = Bootstrapper.Instance.ConfigManager;
                //get the Lighting_LUT path
                string lut_xyz_name = cfgMgr.CGTPatchSets["Lighting_LUT"];
                string refPath = System.IO.Path.GetDirectoryName(cfgMgr.LoaderFileInfo.DisplaysXmlPath) + 
                                "\\" + lut_xyz_name + ".csv";
                this.iop.Options.CGT_Patchset_CSV = refPath;
            }
            // Runs after the default path is stored, so the first build reads the filled-in
            // option.
            this.UpdateList();
        }

        /// <summary>
        /// These three options change which file is read or which RGB levels a definition gives, so
        /// they rebuild the whole list; any other property goes to the base handling.
        /// </summary>
        protected override void OptionsChanged(string propertyName) {
            if(propertyName == nameof(options.Is8Bit) ||
               propertyName == nameof(options.IsVideoLevels) ||
               propertyName == nameof(options.CGT_Patchset_CSV)) {
                this.UpdateList();
            }
            else {
                base.OptionsChanged(propertyName);
            }
        }


        /// <summary>
        /// Rebuilds the items under syncRoot: old points are released, the patch set is loaded
        /// through the COM library, and the white point is used if nothing was added.
        /// </summary>
        protected override void DoUpdateList() {
            lock (this.syncRoot) {
                foreach (MeasureDataPoint md in items) {
                    // Handlers are removed before Dispose so discarded points can no longer raise
                    // events into this collection.
                    md.MeasurementUpdated -= this.MeasurePointDataUpdated;
                    md.PropertyChanged -= this.OnMeasureDataPropertyChanged;
                    md.Dispose();
                }
                items.Clear();
                // CalContext is tried first, then ReportContext; if neither supplies a library, no
                // file is read and the white-point fallback below fills the list.
                var lib = (this.iop as CalContext)?.GetColorLibCOM();
                if(lib == null) {
                    lib = (this.iop as ReportContext)?.GetColorLibCOM();
                }

                if (lib != null) {
                    // orig keeps the path as it was before any substitution, so the Matrix_LUT
                    // default only fixes the stored option. This build still reads orig, and a
                    // missing file leaves mdffGenerated false.
                    string orig = options.CGT_Patchset_CSV;
                    if (!File.Exists(options.CGT_Patchset_CSV)) {
                        string lut_xyz_name = Bootstrapper.Instance.ConfigManager.CGTPatchSets["Matrix_LUT"];
                        string refPath = Path.GetDirectoryName(Bootstrapper.Instance.ConfigManager.LoaderFileInfo.DisplaysXmlPath) + 
                                        "\\" + lut_xyz_name + ".csv";
                        options.CGT_Patchset_CSV = refPath;
                    }
                    string mdffPath = Path.GetTempPath();
                    // The MDFF file goes in the temp folder and takes the base name of orig, so
                    // each CSV name maps to one temp file that is rewritten on each rebuild.
                    mdffPath = mdffPath + "\\" + Path.GetFileNameWithoutExtension(orig) + ".mdff";
                    bool mdffGenerated = false;
                    if (!String.IsNullOrEmpty(orig)) {
                        if (File.Exists(orig)) {
                            mdffGenerated = lib.GenerateMDFF(orig, mdffPath);
                        }
                    }
                    if (mdffGenerated == true) {
                        CalContext calContext = this.iop as CalContext;
                        // Randomizing the patch order is read only from a CalContext, so with a
                        // ReportContext it stays false.
                        bool randomize = false;
                        if (calContext != null) {
                            randomize = calContext.DisplayResponse.CGTPatchRandomize;
                        }
                        CustomColorDefinitionSet n = new CustomColorDefinitionSet(mdffPath, randomize);
                        foreach (IColorDefinition x in n.DefinitionSet) {
                            ushort redLevel, greenLevel, blueLevel;
                            // Levels depend on the gamut coordinates, 8-bit or wider range, video
                            // or full levels, RGB rounding and HDR, which is why those options
                            // matter for the points.
                            x.GetRGB_Vals(options.GamutCoordinates, options.Is8Bit, options.IsVideoLevels,
                                options.CC_CustomSet.RoundRGB, options.GammaController.IsHDR,
                                out redLevel, out greenLevel, out blueLevel);
                            AddPoint(x, redLevel, greenLevel, blueLevel);
                        }
                    }
                }

                // Reached when there is no library, no usable file, MDFF generation fails, or
                // every definition collapsed to nothing.
                if (items.Count == 0) {
                    //we don't have a custom file, so just go with white point
                    IColorDefinition x = ColorCheckerSource.WhiteSource[0];
                    ushort redLevel, greenLevel, blueLevel;
                    x.GetRGB_Vals(options.GamutCoordinates, options.Is8Bit, options.IsVideoLevels,
                        options.CC_CustomSet.RoundRGB, options.GammaController.IsHDR,
                        out redLevel, out greenLevel, out blueLevel);
                    AddPoint(x, redLevel, greenLevel, blueLevel);
                }
                // A single Reset is raised after the whole rebuild, so listeners reload the list
                // rather than track single adds.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Left empty because each point's label is set from its definition name in AddPoint.
        /// </summary>
        protected override void UpdateLabels() {
        }

        protected override void OnMeasuredPointUpdated() {
            base.OnMeasuredPointUpdated();
        }

        /// <summary>
        /// The packed 32-bit levels serve as the point's PatternIndex and as the duplicate key: a
        /// second definition with the same red, green and blue levels is dropped and the first name
        /// is kept.
        /// </summary>
        private void AddPoint(IColorDefinition colorDef, 
                              ushort redLevel, ushort greenLevel, ushort blueLevel) {
            MeasureDataPoint dataPoint;
            ulong colorIndex = Colorspace.EncodeRGB_Index(redLevel, greenLevel, blueLevel);
            int cubeIndex = CubeCollection.PackTo32Bit(redLevel, greenLevel, blueLevel);
            if (!items.Exists((point) => point.PatternIndex == cubeIndex)) {
                dataPoint = new MeasureDataPoint(FullColorspace, cubeIndex, colorIndex, true);
                dataPoint.Label = colorDef.Name;
                dataPoint.MeasurementUpdated += this.MeasurePointDataUpdated;
                dataPoint.PropertyChanged += this.OnMeasureDataPropertyChanged;
                items.Add(dataPoint);
            }
        }

        /// <summary>
        /// Reverses the packing from AddPoint: the index is unpacked into levels and encoded again,
        /// giving the same value AddPoint stored as the point's colorspace index.
        /// </summary>
        public override ulong GetColorspaceIndexFromCollectionIndex(int index) {
            ushort r, g, b;
            CubeCollection.Unpack32Bit(index, out r, out g, out b);
            return Colorspace.EncodeRGB_Index(r, g, b);
        }

        protected override void DisposeManaged() {
            base.DisposeManaged();
        }
    }

    /// <summary>
    /// Subclass with only a parameterless constructor and no added members.
    /// </summary>
    public class HistoryMeasureDataPoint : MeasureDataPoint {
        public HistoryMeasureDataPoint() : base() { }
    }
}
