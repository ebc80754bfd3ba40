/*
 * Builds the list of color checker measurement points from the reference patch sets switched on in
 * the options, plus an optional custom set. Each definition is converted to RGB levels for the
 * current gamut, bit depth, video levels and HDR state. The option names listed in OptionsChanged
 * trigger a full rebuild through UpdateList, which runs DoUpdateList. DoUpdateList holds syncRoot,
 * disposes the old points and ends with a Reset notification. AddPoint keeps one point per RGB
 * triple, keyed by the packed value also stored as PatternIndex, and merges component-channel
 * points into patches that have the same levels.
 */
namespace Cal.CalIO {
    using CalBinding;
    using System;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary> A color checker specific collection. </summary>
    public class ColorCheckerCollection : MeasureCollection {
        /// <summary> The target nits for an SDR measurement. </summary>
        public const double SDR_TargetNits = 100;

        /// <summary>
        /// Gates rebuilds on the colorspace's gamma and target events; while it is false those
        /// events change nothing.
        /// </summary>
        private bool ListUsesDynamicGamma = false;
        /// <summary>
        /// HDR state used by the last DoUpdateList; OptionsChanged compares it on gamma changes to
        /// detect a switch into or out of HDR.
        /// </summary>
        private bool LastSetHDR;

        /// <summary>
        /// Always the MeasureDataPoint property set, whatever the collection holds;
        /// CollectionPivotTable reads this to build its rows.
        /// </summary>
        public override System.Reflection.PropertyInfo[] ColorspaceProperties {
            get {
                return MeasureDataPoint.ColorspaceProperties;
            }
        }

        /// <summary> Initializes a new instance of <see cref="ColorCheckerCollection"/>. </summary>
        /// <param name="theColorspace">   The colorspace. </param>
        internal ColorCheckerCollection(IColorspace theColorspace) : base(theColorspace, typeof(MeasureDataPoint), true) {
            // The list is built before this object subscribes to the colorspace events.
            UpdateList();
            UpdateLabels();
            FullColorspace.MeasuredGammaUpdated += NativeGamma_NativeGammaChanged;
            FullColorspace.TargetsChanged += FullColorspace_TargetsChanged;
        }

        private void FullColorspace_TargetsChanged(object sender, EventArgs e) {
            if (ListUsesDynamicGamma) {
                UpdateList();
            }
        }

        private void NativeGamma_NativeGammaChanged(object sender, NativeGammaChangedArg e) {
            if (ListUsesDynamicGamma) {
                UpdateList();
            }
        }

        /// <summary> Options changed. </summary>
        /// <param name="propertyName"> Name of the property. </param>
        protected override void OptionsChanged(string propertyName) {
            // Each name in the first group always triggers a rebuild. CC_CustomSet matters only
            // when the custom set is included. Gamma and surround changes rebuild only for a
            // dynamic-gamma custom set, or when HDR has switched since the last build. Handled
            // names return without reaching the base handler; all other names go to it.
            switch (propertyName) {
                case nameof(options.CC_IncludeBlack):
                case nameof(options.CC_IncludeVideo):
                case nameof(options.CC_IncludeClassic):
                case nameof(options.CC_IncludeFullSat):
                case nameof(options.CC_IncludeSG):
                case nameof(options.CC_IncludeCustom):
                case nameof(options.GamutCoordinates):
                case nameof(options.CC_IncludeComponentColors):
                case nameof(options.IsVideoLevels):
                case "FullColorspaceTargetsUpdateKey": UpdateList(); return;
                case nameof(options.CC_CustomSet): if (options.CC_IncludeCustom) { UpdateList(); } return;
                case nameof(options.DisplaySurround):
                case nameof(options.Gamma): if ((options.CC_IncludeCustom && options.CC_CustomSet.DynamicGamma) || (LastSetHDR != options.GammaController.IsHDR)) { UpdateList(); }
                    return;
            }
            base.OptionsChanged(propertyName);
        }

        /// <summary>
        /// Collects the definitions outside the lock, then replaces items under syncRoot.
        /// </summary>
        protected override void DoUpdateList() {
            // White patches are always included; the optional sets follow in a fixed order.
            var definitionList = ColorCheckerSource.WhiteSource.ToList();

            if (options.CC_IncludeBlack) {
                definitionList.AddRange(ColorCheckerSource.BlackSource);
            }

            if (options.CC_IncludeClassic) {
                definitionList.AddRange(ColorCheckerSource.ClassicCC_Source);
            }

            if (options.CC_IncludeSG) {
                definitionList.AddRange(ColorCheckerSource.ColorCheckerSG_Source);
            }

            if (options.CC_IncludeVideo) {
                definitionList.AddRange(ColorCheckerSource.ColorCheckerVideo_Source);
            }

            if (options.CC_IncludeFullSat) {
                definitionList.AddRange(ColorCheckerSource.FullSatSource);
            }

            // OrderBy reads the whole list before it yields, so moving items inside the loop is
            // safe. Inserting each gray at 0 in ascending Yn puts the brightest gray first: Yn
            // 0.2, 0.5 and 1.0 end up at the front as 1.0, 0.5, 0.2.
            var grays = definitionList.Where(val => val.IsGray).OrderBy(val => val.Yn);
            foreach (var gray in grays) {
                definitionList.Remove(gray);
                definitionList.Insert(0, gray);
            }

            // The first black definition goes to index 0, ahead of the grays, and appears only
            // once even when the black set was already added.
            if (options.CC_IncludeComponentColors) {
                var blackDef = ColorCheckerSource.BlackSource.FirstOrDefault();
                if (definitionList.Contains(blackDef)) {
                    definitionList.Remove(blackDef);
                }

                definitionList.Insert(0, blackDef);
            }

            lock (syncRoot) {
                // Recorded inside the lock along with the new items, for the HDR check in
                // OptionsChanged.
                LastSetHDR = options.GammaController.IsHDR;
                // Old points are detached from both handlers before disposal, so they raise
                // nothing into this collection afterwards.
                foreach (var point in items) {
                    point.MeasurementUpdated -= MeasurePointDataUpdated;
                    point.PropertyChanged -= OnMeasureDataPropertyChanged;
                    point.Dispose();
                }
                items.Clear();

                for (int i = 0; i < definitionList.Count; i++) {
                    // Fixed-set patches pass true for the rounding flag, while custom patches use
                    // the custom set's RoundRGB.
                    definitionList[i].GetRGB_Vals(options.GamutCoordinates, options.Is8Bit, options.IsVideoLevels, true, options.GammaController.IsHDR, out ushort red, out ushort green, out ushort blue);
                    AddPoint(definitionList[i].Name, red, green, blue);
                    if (options.CC_IncludeComponentColors) {
                        AddRgbComponents(definitionList[i].Name, red, green, blue);
                    }
                }

                if (options.CC_IncludeCustom) {
                    bool override8Bit = options.Is8Bit;
                    foreach (var def in options.CC_CustomSet.DefinitionSet) {
                        ushort red, green, blue;
                        // A dynamic-gamma custom set takes its levels from the gamma controller
                        // and the colorspace's MinY and MaxY; otherwise only the HDR flag is
                        // passed, as for the fixed sets.
                        if (options.CC_CustomSet.DynamicGamma) {
                            def.GetRGB_Vals(options.GamutCoordinates, options.GammaController, FullColorspace.MinY, FullColorspace.MaxY, override8Bit, options.IsVideoLevels, options.CC_CustomSet.RoundRGB, out red, out green, out blue);
                        }
                        else {
                            def.GetRGB_Vals(options.GamutCoordinates, override8Bit, options.IsVideoLevels, options.CC_CustomSet.RoundRGB, options.GammaController.IsHDR, out red, out green, out blue);
                        }

                        AddPoint(def.Name, red, green, blue);
                        if (options.CC_IncludeComponentColors) {
                            AddRgbComponents(def.Name, red, green, blue);
                        }
                    }
                }

                // Reset tells listeners to reread the whole list instead of applying item changes.
                base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }


        /// <summary>
        /// Adds three single-channel points for a patch. Each keeps one of the patch's levels and
        /// sets the other two to the 0% level, which depends on bit depth and video levels. The
        /// names get the suffixes _R, _G and _B.
        /// </summary>
        private void AddRgbComponents(string name, ushort redLevel, ushort greenLevel, ushort blueLevel) {
            var redName = name + "_R";
            var greenName = name + "_G";
            var blueName = name + "_B";
            var zeroClrLevel = (ushort)Utility.GetBitFromPercent(0d, options.Is8Bit, options.IsVideoLevels, options.CC_CustomSet.RoundRGB);

            AddPoint(redName, redLevel, zeroClrLevel, zeroClrLevel, true);
            AddPoint(greenName, zeroClrLevel, greenLevel, zeroClrLevel, true);
            AddPoint(blueName, zeroClrLevel, zeroClrLevel, blueLevel, true);
        }

        /// <summary>
        /// A new triple creates a labeled point wired to this collection's handlers. For a repeated
        /// triple, a component point only adds its flag to the existing point, which keeps its
        /// label. A main patch that finds a point so far created only as a component takes that
        /// point over: it is relabeled, no longer marked only-component, and moved to the end of
        /// items. For example, a point first added as X_R whose levels match a later patch Y
        /// becomes Y.
        /// </summary>
        private void AddPoint(string name, ushort redLevel, ushort greenLevel, ushort blueLevel, bool isComponent = false) {
            MeasureDataPoint newPoint;
            var index = Colorspace.EncodeRGB_Index(redLevel, greenLevel, blueLevel);
            var cubeIndex = CubeCollection.PackTo32Bit(redLevel, greenLevel, blueLevel);
            // Matching on the packed RGB value keeps duplicate points out even when their names
            // differ.
            var registered = items.FirstOrDefault(p => p.PatternIndex == cubeIndex);

            if (registered == null) {
                newPoint = new MeasureDataPoint(FullColorspace, cubeIndex, index, true);
                newPoint.Label = name;
                newPoint.IsComponentColor = isComponent;
                newPoint.IsOnlyComponentColor = isComponent;
                newPoint.MeasurementUpdated += MeasurePointDataUpdated;
                newPoint.PropertyChanged += OnMeasureDataPropertyChanged;
                items.Add(newPoint);
            }
            else {
                if (isComponent) {
                    registered.IsComponentColor = true;
                }
                else {
                    if (registered.IsOnlyComponentColor) {
                        items.Remove(registered);
                        registered.Label = name;
                        registered.IsOnlyComponentColor = false;
                        items.Add(registered);
                    }
                }
            }
        }

        /// <summary>
        /// Labels are set in AddPoint, so this override does nothing.
        /// </summary>
        protected override void UpdateLabels() {
        }

        /// <summary>
        /// Reads the collection index as the packed 32-bit RGB value that AddPoint stores as
        /// PatternIndex, unpacks it, and encodes it again as a colorspace index.
        /// </summary>
        public override ulong GetColorspaceIndexFromCollectionIndex(int index) {
            CubeCollection.Unpack32Bit(index, out ushort r, out ushort g, out ushort b);
            return Colorspace.EncodeRGB_Index(r, g, b);
        }

        /// <summary>
        /// Unsubscribes from the two colorspace events hooked in the constructor before base
        /// cleanup runs.
        /// </summary>
        protected override void DisposeManaged() {
            FullColorspace.MeasuredGammaUpdated -= NativeGamma_NativeGammaChanged;
            FullColorspace.TargetsChanged -= FullColorspace_TargetsChanged;
            base.DisposeManaged();
        }
    }
}
