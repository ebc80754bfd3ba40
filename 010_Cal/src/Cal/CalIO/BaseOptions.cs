using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CalAppPlatform;

namespace Cal.CalIO
{
    /// <summary>
    /// One complete set of option values (the store behind an OptionsMaster), and the catalogue of
    /// the option properties (the *Prop fields, all IOptions properties) that OptionsMaster maps
    /// to a parent or to its own set. Changes of the values a colorspace's targets depend on are
    /// also raised as ColorSpacePropertyChanged.
    /// </summary>
    public abstract class BaseOptions : IOptions
    {
        #region option properties
        static PropertyInfo P(string name)
        {
            return typeof(IOptions).GetProperty(name);
        }

        public static readonly PropertyInfo TargetsConverterProp = P(nameof(IOptions.TargetsConverter));
        public static readonly PropertyInfo AvailableGrayscaleLevelsProp = P(nameof(IOptions.AvailableGrayscaleLevels));
        public static readonly PropertyInfo AvailableGrayscaleTwoPointProp = P(nameof(IOptions.AvailableGrayscaleTwoPoint));
        public static readonly PropertyInfo AvailableGrayscaleClippingProp = P(nameof(IOptions.AvailableGrayscaleClipping));
        public static readonly PropertyInfo SelectedGrayscaleLevelsProp = P(nameof(IOptions.SelectedGrayscaleLevels));
        public static readonly PropertyInfo SaturationLevelsProp = P(nameof(IOptions.SaturationLevels));
        public static readonly PropertyInfo UseConstantSautrationLuminanceProp = P(nameof(IOptions.UseConstantSautrationLuminance));
        public static readonly PropertyInfo AmbientOffset_XProp = P(nameof(IOptions.AmbientOffset_X));
        public static readonly PropertyInfo AmbientOffset_YProp = P(nameof(IOptions.AmbientOffset_Y));
        public static readonly PropertyInfo AmbientOffset_ZProp = P(nameof(IOptions.AmbientOffset_Z));
        public static readonly PropertyInfo AmbientOffset_Y_FlProp = P(nameof(IOptions.AmbientOffset_Y_Fl));
        public static readonly PropertyInfo AmbientOffset_Y_UnitProp = P(nameof(IOptions.AmbientOffset_Y_Unit));
        public static readonly PropertyInfo ScreenOffset_xProp = P(nameof(IOptions.ScreenOffset_x));
        public static readonly PropertyInfo ScreenOffset_yProp = P(nameof(IOptions.ScreenOffset_y));
        public static readonly PropertyInfo ScreenOffset_YProp = P(nameof(IOptions.ScreenOffset_Y));
        public static readonly PropertyInfo GamutLevelProp = P(nameof(IOptions.GamutLevel));
        public static readonly PropertyInfo GamutBitProp = P(nameof(IOptions.GamutBit));
        public static readonly PropertyInfo AvailableGamutRampLevelsProp = P(nameof(IOptions.AvailableGamutRampLevels));
        public static readonly PropertyInfo SelectedGamutRampLevelsProp = P(nameof(IOptions.SelectedGamutRampLevels));
        public static readonly PropertyInfo GamutCoordinatesProp = P(nameof(IOptions.GamutCoordinates));
        public static readonly PropertyInfo GamutWhitePointProp = P(nameof(IOptions.GamutWhitePoint));
        public static readonly PropertyInfo GamutWhitePoint_xProp = P(nameof(IOptions.GamutWhitePoint_x));
        public static readonly PropertyInfo GamutWhitePoint_yProp = P(nameof(IOptions.GamutWhitePoint_y));
        public static readonly PropertyInfo GamutWhitePoint_CCTProp = P(nameof(IOptions.GamutWhitePoint_CCT));
        public static readonly PropertyInfo GamutPrimariesProp = P(nameof(IOptions.GamutPrimaries));
        public static readonly PropertyInfo GamutUseNativeGammaProp = P(nameof(IOptions.GamutUseNativeGamma));
        public static readonly PropertyInfo HistoryPointCountProp = P(nameof(IOptions.HistoryPointCount));
        public static readonly PropertyInfo HistoryPointLabelProp = P(nameof(IOptions.HistoryPointLabel));
        public static readonly PropertyInfo GammaProp = P(nameof(IOptions.Gamma));
        public static readonly PropertyInfo MasteringMinProp = P(nameof(IOptions.MasteringMin));
        public static readonly PropertyInfo MasteringMaxProp = P(nameof(IOptions.MasteringMax));
        public static readonly PropertyInfo GammaFormulaProp = P(nameof(IOptions.GammaFormula));
        public static readonly PropertyInfo ConvertToFormulaProp = P(nameof(IOptions.ConvertToFormula));
        public static readonly PropertyInfo GammaControllerProp = P(nameof(IOptions.GammaController));
        public static readonly PropertyInfo CustomGammaProp = P(nameof(IOptions.CustomGamma));
        public static readonly PropertyInfo UseMeasuredBlackProp = P(nameof(IOptions.UseMeasuredBlack));
        public static readonly PropertyInfo AdjustBlackToTargetProp = P(nameof(IOptions.AdjustBlackToTarget));
        public static readonly PropertyInfo BlackLevelTargetProp = P(nameof(IOptions.BlackLevelTarget));
        public static readonly PropertyInfo BlackLevelTargetFlProp = P(nameof(IOptions.BlackLevelTargetFl));
        public static readonly PropertyInfo BlackLevelTargetUnitProp = P(nameof(IOptions.BlackLevelTargetUnit));
        public static readonly PropertyInfo UseMeasuredWhiteProp = P(nameof(IOptions.UseMeasuredWhite));
        public static readonly PropertyInfo WhiteLevelTargetProp = P(nameof(IOptions.WhiteLevelTarget));
        public static readonly PropertyInfo WhiteLevelTargetFlProp = P(nameof(IOptions.WhiteLevelTargetFl));
        public static readonly PropertyInfo WhiteLevelTargetUnitProp = P(nameof(IOptions.WhiteLevelTargetUnit));
        public static readonly PropertyInfo DisplaySurroundProp = P(nameof(IOptions.DisplaySurround));
        public static readonly PropertyInfo DisplaySurroundFlProp = P(nameof(IOptions.DisplaySurroundFl));
        public static readonly PropertyInfo DisplaySurroundUnitProp = P(nameof(IOptions.DisplaySurroundUnit));
        public static readonly PropertyInfo IsVideoLevelsProp = P(nameof(IOptions.IsVideoLevels));
        public static readonly PropertyInfo Is8BitProp = P(nameof(IOptions.Is8Bit));
        public static readonly PropertyInfo BlackLevelProp = P(nameof(IOptions.BlackLevel));
        public static readonly PropertyInfo WhiteLevelProp = P(nameof(IOptions.WhiteLevel));
        public static readonly PropertyInfo CC_IncludeBlackProp = P(nameof(IOptions.CC_IncludeBlack));
        public static readonly PropertyInfo CC_IncludeClassicProp = P(nameof(IOptions.CC_IncludeClassic));
        public static readonly PropertyInfo CC_IncludeFullSatProp = P(nameof(IOptions.CC_IncludeFullSat));
        public static readonly PropertyInfo CC_IncludeSGProp = P(nameof(IOptions.CC_IncludeSG));
        public static readonly PropertyInfo CC_IncludeVideoProp = P(nameof(IOptions.CC_IncludeVideo));
        public static readonly PropertyInfo CC_IncludeCustomProp = P(nameof(IOptions.CC_IncludeCustom));
        public static readonly PropertyInfo CC_IncludeComponentColorsProp = P(nameof(IOptions.CC_IncludeComponentColors));
        public static readonly PropertyInfo CC_AvailableCustomSetsProp = P(nameof(IOptions.CC_AvailableCustomSets));
        public static readonly PropertyInfo CC_CustomSetProp = P(nameof(IOptions.CC_CustomSet));
        public static readonly PropertyInfo CGT_MDFF_FileProp = P(nameof(IOptions.CGT_Patchset_CSV));
        public static readonly PropertyInfo UniformityRunTypeProp = P(nameof(IOptions.UniformityRunType));
        public static readonly PropertyInfo UniformityRowsProp = P(nameof(IOptions.UniformityRows));
        public static readonly PropertyInfo UniformityColumnsProp = P(nameof(IOptions.UniformityColumns));
        public static readonly PropertyInfo AvailableCubeDescriptionsProp = P(nameof(IOptions.AvailableCubeDescriptions));
        public static readonly PropertyInfo SelectedCubeDescriptionProp = P(nameof(IOptions.SelectedCubeDescription));
        public static readonly PropertyInfo SelectedCubeControllerProp = P(nameof(IOptions.SelectedCubeController));

        /// <summary>
        /// Every property an options chain maps, each once.
        /// </summary>
        public static readonly ReadOnlyCollection<PropertyInfo> OptionsProperties = new ReadOnlyCollection<PropertyInfo>(
            typeof(BaseOptions).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.FieldType == typeof(PropertyInfo))
                .Select(field => (PropertyInfo)field.GetValue(null)).ToList());

        /// <summary>
        /// The names whose change moves a colorspace's targets or black and white.
        /// </summary>
        static readonly string[] ColorSpacePropertyNames = {
            nameof(BlackLevelTarget), nameof(UseMeasuredBlack), nameof(UseMeasuredWhite), nameof(WhiteLevelTarget),
            nameof(AmbientOffset_Y), nameof(GamutUseNativeGamma), nameof(GamutCoordinates), nameof(DisplaySurround),
            nameof(GammaFormula), nameof(MasteringMin), nameof(MasteringMax), nameof(Gamma), nameof(IsVideoLevels) };

        public static PropertyInfo PropertyInfo_For_PropertyName(string propertyName)
        {
            return OptionsProperties.FirstOrDefault(prop => prop.Name == propertyName);
        }

        /// <summary>
        /// The user's run settings, shared by every options set.
        /// </summary>
        public static IUI_OptionsSource UI_OptionsSource { get; set; } = new UI_OptionsDefaults();

        /// <summary>
        /// The catalogue the Available* lists are taken from; empty lists while none is set.
        /// </summary>
        internal static IOptionsDataSource OptionsDataSource { get; set; }

        /// <summary>
        /// Two sets are equal when every readable option property holds an equal value.
        /// </summary>
        public static bool Compare_IOptions(IOptions first, IOptions second)
        {
            if (ReferenceEquals(first, second))
            {
                return true;
            }
            if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
            {
                return false;
            }
            return OptionsProperties.Where(prop => prop.CanRead).All(prop => Equals(prop.GetValue(first, null), prop.GetValue(second, null)));
        }

        /// <summary>
        /// Takes the gamut and the luminance range a target file names.
        /// </summary>
        public static void SetOptionsFromTarget(IOptions options, FullColorspaceTargets targets)
        {
            if (targets.Gamut != null)
            {
                options.GamutCoordinates = targets.Gamut;
            }
            if (targets.MaxY.HasValue)
            {
                options.UseMeasuredWhite = false;
                options.WhiteLevelTarget = targets.MaxY.Value;
            }
            if (targets.MinY.HasValue)
            {
                options.UseMeasuredBlack = false;
                options.BlackLevelTarget = targets.MinY.Value;
            }
        }
        #endregion

        #region store
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        IGammaFormula gammaController;
        bool disposed;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangedEventHandler ColorSpacePropertyChanged;

        protected BaseOptions()
        {
            nonGenericSaveProps = new ReadOnlyCollection<PropertyInfo>(new[] { GamutCoordinatesProp, GamutWhitePointProp, GamutPrimariesProp, CustomGammaProp, SelectedGrayscaleLevelsProp, SelectedGamutRampLevelsProp, CC_CustomSetProp, SaturationLevelsProp, SelectedCubeDescriptionProp, TargetsConverterProp });
            GamutCoordinates = CalGamut.GetD65();
        }

        /// <summary>
        /// Properties saved by GetDefaultSaveData's own fields rather than by name and text.
        /// </summary>
        protected readonly ReadOnlyCollection<PropertyInfo> nonGenericSaveProps;

        T Get<T>(string name, T defaultValue)
        {
            object value;
            return values.TryGetValue(name, out value) ? (T)value : defaultValue;
        }

        void Set<T>(string name, T value)
        {
            object old;
            if (values.TryGetValue(name, out old) && Equals(old, value))
            {
                return;
            }
            values[name] = value;
            OnPropertyChanged(name);
        }

        protected void OnPropertyChanged(string name)
        {
            if (name == nameof(GammaFormula) || name == nameof(CustomGamma))
            {
                gammaController = null;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            if (ColorSpacePropertyNames.Contains(name))
            {
                ColorSpacePropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        public virtual string Name { get { return "Options"; } }
        #endregion

        #region values
        public IUI_OptionsSource UI_Options { get { return UI_OptionsSource; } }
        public IRGB_XYZ_Converter TargetsConverter { get { return Get<IRGB_XYZ_Converter>(nameof(TargetsConverter), null); } set { Set(nameof(TargetsConverter), value); } }

        IEnumerable<CalLevels> LevelsAtDepth(Func<CalLevelsFamily, bool> family)
        {
            int bits = Is8Bit ? 8 : 10;
            var families = OptionsDataSource?.SupportedLevelOptions ?? new ReadOnlyCollection<CalLevelsFamily>(new CalLevelsFamily[0]);
            return families.Where(family).SelectMany(f => f.currentLevels).Where(level => level.BitDepth == bits && level.IsVideo == IsVideoLevels);
        }

        public ReadOnlyCollection<CalLevels> AvailableGrayscaleLevels { get { return LevelsAtDepth(f => !f.IsTwoPointBalance && !f.IsClippingRamp).ToList().AsReadOnly(); } }
        public ReadOnlyCollection<CalLevels> AvailableGrayscaleTwoPoint { get { return LevelsAtDepth(f => f.IsTwoPointBalance).ToList().AsReadOnly(); } }
        public ReadOnlyCollection<CalLevels> AvailableGrayscaleClipping { get { return LevelsAtDepth(f => f.IsClippingRamp).ToList().AsReadOnly(); } }
        public ReadOnlyCollection<CalLevels> AvailableGamutRampLevels { get { return AvailableGrayscaleLevels; } }
        public CalLevels SelectedGrayscaleLevels { get { return Get(nameof(SelectedGrayscaleLevels), AvailableGrayscaleLevels.FirstOrDefault()); } set { Set(nameof(SelectedGrayscaleLevels), value); } }
        public CalLevels SelectedGamutRampLevels { get { return Get(nameof(SelectedGamutRampLevels), AvailableGamutRampLevels.FirstOrDefault()); } set { Set(nameof(SelectedGamutRampLevels), value); } }

        /// <summary>
        /// The built-in 100% table, then the saturation tables of the sources file.
        /// </summary>
        public ReadOnlyCollection<SourceSaturationDescription> AvailableSaturationLevels { get { return Get(nameof(AvailableSaturationLevels), fullSaturationOnly.Concat((OptionsDataSource as ConfigurationManager)?.SourceSaturations ?? new List<SourceSaturationDescription>()).ToList().AsReadOnly()); } }
        static readonly ReadOnlyCollection<SourceSaturationDescription> fullSaturationOnly = new ReadOnlyCollection<SourceSaturationDescription>(SourceSaturationDescription.Get100PercentOnly());
        public SourceSaturationDescription SaturationLevels { get { return Get(nameof(SaturationLevels), AvailableSaturationLevels.FirstOrDefault()); } set { Set(nameof(SaturationLevels), value); } }
        public IBaseSaturationSource SaturationSource { get { return SaturationLevels == null ? null : SaturationSourceFactory.GetSaturationSource(SaturationLevels); } }
        public bool UseConstantSautrationLuminance { get { return Get(nameof(UseConstantSautrationLuminance), false); } set { Set(nameof(UseConstantSautrationLuminance), value); } }
        public bool UseConstantSautrationLuminanceEnabled { get { return SaturationLevels != null; } }

        public double AmbientOffset_X { get { return Get(nameof(AmbientOffset_X), 0.0); } set { Set(nameof(AmbientOffset_X), value); } }
        public double AmbientOffset_Y { get { return Get(nameof(AmbientOffset_Y), 0.0); } set { Set(nameof(AmbientOffset_Y), value); } }
        public double AmbientOffset_Z { get { return Get(nameof(AmbientOffset_Z), 0.0); } set { Set(nameof(AmbientOffset_Z), value); } }
        public double AmbientOffset_Y_Fl { get { return Formulas.ftL(AmbientOffset_Y); } set { AmbientOffset_Y = FromFl(value); } }
        public double AmbientOffset_Y_Unit { get { return ToUnit(AmbientOffset_Y); } set { AmbientOffset_Y = FromUnit(value); } }
        public double ScreenOffset_x { get { return Get(nameof(ScreenOffset_x), 0.0); } set { Set(nameof(ScreenOffset_x), value); } }
        public double ScreenOffset_y { get { return Get(nameof(ScreenOffset_y), 0.0); } set { Set(nameof(ScreenOffset_y), value); } }
        public double ScreenOffset_Y { get { return Get(nameof(ScreenOffset_Y), 0.0); } set { Set(nameof(ScreenOffset_Y), value); } }

        public double GamutLevel { get { return Get(nameof(GamutLevel), 100.0); } set { Set(nameof(GamutLevel), value); OnPropertyChanged(nameof(GamutBit)); } }
        public ReadOnlyCollection<double> AvailableGamutLevels { get { return new ReadOnlyCollection<double>(new[] { 100.0, 75.0, 50.0 }); } }
        public int GamutBit { get { return Utility.GetBitFromPercent(GamutLevel, Is8Bit, IsVideoLevels); } }

        public CalGamut GamutCoordinates { get { return Get<CalGamut>(nameof(GamutCoordinates), null); } set { Set(nameof(GamutCoordinates), value); } }
        public WhitePoints GamutWhitePoint
        {
            get { return WhitePoints.GetWhitePoint(GamutCoordinates.White.WhitePointType); }
            set { GamutCoordinates.White.WhitePointType = value.WhitePointType; OnWhiteChanged(); }
        }
        public double GamutWhitePoint_x { get { return GamutCoordinates.White.x; } set { GamutCoordinates.White.x = value; OnWhiteChanged(); } }
        public double GamutWhitePoint_y { get { return GamutCoordinates.White.y; } set { GamutCoordinates.White.y = value; OnWhiteChanged(); } }
        public double GamutWhitePoint_CCT
        {
            get { return Formulas.CCT(Formulas.N(GamutWhitePoint_x, GamutWhitePoint_y)); }
            set
            {
                double x, y;
                Formulas.CCT_DSeries(value, out x, out y);
                GamutCoordinates.GamutCopyInProgress = true;
                GamutCoordinates.White.x = x;
                GamutCoordinates.White.y = y;
                GamutCoordinates.GamutCopyInProgress = false;
                OnWhiteChanged();
            }
        }
        void OnWhiteChanged()
        {
            OnPropertyChanged(nameof(GamutWhitePoint));
            OnPropertyChanged(nameof(GamutCoordinates));
        }
        public GamutPrimarySet GamutPrimaries { get { return GamutCoordinates.Primaries; } set { GamutCoordinates.Primaries = value; OnPropertyChanged(nameof(GamutPrimaries)); OnPropertyChanged(nameof(GamutCoordinates)); } }
        public bool GamutUseNativeGamma { get { return Get(nameof(GamutUseNativeGamma), false); } set { Set(nameof(GamutUseNativeGamma), value); } }

        public int HistoryPointCount { get { return Get(nameof(HistoryPointCount), 100); } set { Set(nameof(HistoryPointCount), value); } }
        public HistoryLabelTypes HistoryPointLabel { get { return Get(nameof(HistoryPointLabel), HistoryLabelTypes.ReadCount); } set { Set(nameof(HistoryPointLabel), value); } }

        /// <summary>
        /// The gamma controller is built from the formula and carries the exponent and mastering
        /// range of this set.
        /// </summary>
        public IGammaFormula GammaController
        {
            get
            {
                if (gammaController == null)
                {
                    gammaController = GammaFormulaGenerator.GetGammaController(GammaFormula, CustomGamma);
                }
                var exponent = gammaController as IGammaExponent;
                if (exponent != null)
                {
                    exponent.Exponent = Gamma;
                }
                var mastering = gammaController as IMasteringReferencedGamma;
                if (mastering != null)
                {
                    mastering.MasteringMin = MasteringMin;
                    mastering.MasteringMax = MasteringMax;
                }
                return gammaController;
            }
        }
        public double Gamma { get { return Get(nameof(Gamma), 2.2); } set { Set(nameof(Gamma), value); } }
        public double MasteringMin { get { return Get(nameof(MasteringMin), 0.005); } set { Set(nameof(MasteringMin), value); } }
        public double MasteringMax { get { return Get(nameof(MasteringMax), 1000.0); } set { Set(nameof(MasteringMax), value); } }
        public GammaFormulas GammaFormula { get { return Get(nameof(GammaFormula), GammaFormulas.PowerFunction); } set { Set(nameof(GammaFormula), value); } }
        public GammaFormulas ConvertToFormula { get { return Get(nameof(ConvertToFormula), GammaFormulas.PowerFunction); } set { Set(nameof(ConvertToFormula), value); } }
        public CustomGammaSpline CustomGamma { get { return Get<CustomGammaSpline>(nameof(CustomGamma), null); } set { Set(nameof(CustomGamma), value); } }

        public bool UseMeasuredBlack { get { return Get(nameof(UseMeasuredBlack), true); } set { Set(nameof(UseMeasuredBlack), value); } }
        public bool AdjustBlackToTarget { get { return Get(nameof(AdjustBlackToTarget), false); } set { Set(nameof(AdjustBlackToTarget), value); } }
        public double BlackLevelTarget { get { return Get(nameof(BlackLevelTarget), 0.0); } set { Set(nameof(BlackLevelTarget), value); } }
        public double BlackLevelTargetFl { get { return Formulas.ftL(BlackLevelTarget); } set { BlackLevelTarget = FromFl(value); } }
        public double BlackLevelTargetUnit { get { return ToUnit(BlackLevelTarget); } set { BlackLevelTarget = FromUnit(value); } }
        public bool UseMeasuredWhite { get { return Get(nameof(UseMeasuredWhite), true); } set { Set(nameof(UseMeasuredWhite), value); } }
        public double WhiteLevelTarget { get { return Get(nameof(WhiteLevelTarget), 100.0); } set { Set(nameof(WhiteLevelTarget), value); } }
        public double WhiteLevelTargetFl { get { return Formulas.ftL(WhiteLevelTarget); } set { WhiteLevelTarget = FromFl(value); } }
        public double WhiteLevelTargetUnit { get { return ToUnit(WhiteLevelTarget); } set { WhiteLevelTarget = FromUnit(value); } }
        public double DisplaySurround { get { return Get(nameof(DisplaySurround), 5.0); } set { Set(nameof(DisplaySurround), value); } }
        public double DisplaySurroundFl { get { return Formulas.ftL(DisplaySurround); } set { DisplaySurround = FromFl(value); } }
        public double DisplaySurroundUnit { get { return ToUnit(DisplaySurround); } set { DisplaySurround = FromUnit(value); } }

        static double FromFl(double fl)
        {
            return fl / Formulas.ftL(1.0);
        }

        double ToUnit(double cdm2)
        {
            switch (UI_Options.LumaUnit)
            {
                case LumaUnits.fL: return Formulas.ftL(cdm2);
                case LumaUnits.fc: return Formulas.ftC(cdm2 * Math.PI);
                case LumaUnits.Lux: return cdm2 * Math.PI;
                default: return cdm2;
            }
        }

        double FromUnit(double value)
        {
            return value / ToUnit(1.0);
        }

        public bool IsVideoLevels
        {
            get { return Get(nameof(IsVideoLevels), true); }
            set { Set(nameof(IsVideoLevels), value); OnLevelsMoved(); }
        }
        public bool IsVideoLevelsOptionEnabled { get { return true; } }
        public bool Is8Bit
        {
            get { return Get(nameof(Is8Bit), true); }
            set { Set(nameof(Is8Bit), value); OnLevelsMoved(); }
        }
        public bool BitDepthOptionEnabled { get { return true; } }

        /// <summary>
        /// Depth and range move every code value: black, white, the gamut code and the level lists.
        /// </summary>
        void OnLevelsMoved()
        {
            OnPropertyChanged(nameof(BlackLevel));
            OnPropertyChanged(nameof(WhiteLevel));
            OnPropertyChanged(nameof(GamutBit));
            OnPropertyChanged(nameof(AvailableGrayscaleLevels));
        }
        public int BlackLevel { get { return Utility.GetBitFromPercent(0, Is8Bit, IsVideoLevels); } }
        public int WhiteLevel { get { return Utility.GetBitFromPercent(100, Is8Bit, IsVideoLevels); } }

        public bool CC_IncludeBlack { get { return Get(nameof(CC_IncludeBlack), true); } set { Set(nameof(CC_IncludeBlack), value); } }
        public bool CC_IncludeClassic { get { return Get(nameof(CC_IncludeClassic), true); } set { Set(nameof(CC_IncludeClassic), value); } }
        public bool CC_IncludeFullSat { get { return Get(nameof(CC_IncludeFullSat), false); } set { Set(nameof(CC_IncludeFullSat), value); } }
        public bool CC_IncludeSG { get { return Get(nameof(CC_IncludeSG), false); } set { Set(nameof(CC_IncludeSG), value); } }
        public bool CC_IncludeVideo { get { return Get(nameof(CC_IncludeVideo), false); } set { Set(nameof(CC_IncludeVideo), value); } }
        public bool CC_IncludeCustom { get { return Get(nameof(CC_IncludeCustom), false); } set { Set(nameof(CC_IncludeCustom), value); } }
        public bool CC_IncludeComponentColors { get { return Get(nameof(CC_IncludeComponentColors), false); } set { Set(nameof(CC_IncludeComponentColors), value); } }
        public ReadOnlyCollection<CustomColorDefinitionSet> CC_AvailableCustomSets { get { return OptionsDataSource?.CustomColorSets ?? new ReadOnlyCollection<CustomColorDefinitionSet>(new CustomColorDefinitionSet[0]); } }
        public CustomColorDefinitionSet CC_CustomSet { get { return Get(nameof(CC_CustomSet), CC_AvailableCustomSets.FirstOrDefault()); } set { Set(nameof(CC_CustomSet), value); } }
        public string CGT_Patchset_CSV { get { return Get(nameof(CGT_Patchset_CSV), ""); } set { Set(nameof(CGT_Patchset_CSV), value); } }

        public ReadOnlyCollection<RunType> AvailableUniformityRunTypes { get { return UniformityDataSet.UniformityRunTypes; } }
        public RunType UniformityRunType { get { return Get(nameof(UniformityRunType), RunType.GrayScale); } set { Set(nameof(UniformityRunType), value); } }
        public int UniformityRows { get { return Get(nameof(UniformityRows), 3); } set { Set(nameof(UniformityRows), value); } }
        public int UniformityColumns { get { return Get(nameof(UniformityColumns), 3); } set { Set(nameof(UniformityColumns), value); } }

        public ReadOnlyCollection<CubeDescription_XML> AvailableCubeDescriptions { get { return OptionsDataSource?.SupportedCubeDescriptions ?? new ReadOnlyCollection<CubeDescription_XML>(new CubeDescription_XML[0]); } }
        public CubeDescription_XML SelectedCubeDescription { get { return Get(nameof(SelectedCubeDescription), AvailableCubeDescriptions.FirstOrDefault()); } set { Set(nameof(SelectedCubeDescription), value); OnPropertyChanged(nameof(SelectedCubeController)); } }
        /// <summary>
        /// The controller of the selected cube description; one per description, so the points it gathers stay with it.
        /// </summary>
        public ICubeDescription SelectedCubeController
        {
            get
            {
                var description = SelectedCubeDescription;
                if (description != null && !values.ContainsKey(nameof(SelectedCubeController) + description.Key))
                {
                    values[nameof(SelectedCubeController) + description.Key] = new LuminanceRampCubeDescription(description);
                }
                return description == null ? null : (ICubeDescription)values[nameof(SelectedCubeController) + description.Key];
            }
        }

        public void SetFromTargets(FullColorspaceTargets targets)
        {
            SetOptionsFromTarget(this, targets);
        }
        #endregion

        #region copy, fields and persistence
        /// <summary>
        /// Takes every writable option value of another set.
        /// </summary>
        public void CopyFrom(IOptions source)
        {
            foreach (var prop in OptionsProperties.Where(p => p.CanRead && p.CanWrite))
            {
                prop.SetValue(this, prop.GetValue(source, null), null);
            }
        }

        public string[] PropertyNames { get { return OptionsProperties.Select(prop => prop.Name).ToArray(); } }

        public IFieldValue GetPropertyValue(string propertyName)
        {
            var prop = PropertyInfo_For_PropertyName(propertyName);
            if (prop == null)
            {
                return null;
            }
            if (Utility.IsNumericType(prop.PropertyType))
            {
                return new BoundDoubleFieldValue(this, prop);
            }
            if (prop.PropertyType == typeof(bool))
            {
                return new BoundBoolFieldValue(this, prop);
            }
            return new BoundStringFieldValue(this, prop);
        }

        /// <summary>
        /// Sets a writable option from its text form; false for an unknown name or unreadable text.
        /// </summary>
        public bool TrySetProperty(string propertyName, string value)
        {
            var prop = PropertyInfo_For_PropertyName(propertyName);
            if (prop == null || !prop.CanWrite)
            {
                return false;
            }
            try
            {
                prop.SetValue(this, FromText(value, prop.PropertyType), null);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is TargetInvocationException)
            {
                return false;
            }
        }

        static object FromText(string value, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The values that need their own fields; OptionsMaster adds the rest by name and text.
        /// </summary>
        protected XML_Options_Data GetDefaultSaveData()
        {
            return new XML_Options_Data
            {
                GamutCoordinates = GamutCoordinates?.GetXMLData(),
                CurrentBitMask = SelectedGrayscaleLevels?.PatternMaskString,
                CurrentFamily = SelectedGrayscaleLevels?.LevelFamily,
                CurrentGamutBitMask = SelectedGamutRampLevels?.PatternMaskString,
                CurrentGamutLevelsFamily = SelectedGamutRampLevels?.LevelFamily,
                CGT_Patchset_CSV = CGT_Patchset_CSV,
                UsesReflectionOptions = true,
            };
        }

        public XML_Options_Data GetSerializedData()
        {
            return GetDefaultSaveData();
        }

        /// <summary>
        /// Restores the own-field values and then every name/text pair.
        /// </summary>
        public bool RestoreSerializedData(XML_Options_Data PersistedData)
        {
            if (PersistedData == null)
            {
                return false;
            }
            if (PersistedData.GamutCoordinates != null)
            {
                GamutCoordinates = new CalGamut(PersistedData.GamutCoordinates);
            }
            SelectedGrayscaleLevels = MatchLevels(AvailableGrayscaleLevels.Concat(AvailableGrayscaleTwoPoint).Concat(AvailableGrayscaleClipping), PersistedData.CurrentFamily, PersistedData.CurrentBitMask) ?? SelectedGrayscaleLevels;
            SelectedGamutRampLevels = MatchLevels(AvailableGamutRampLevels, PersistedData.CurrentGamutLevelsFamily, PersistedData.CurrentGamutBitMask) ?? SelectedGamutRampLevels;
            if (PersistedData.CGT_Patchset_CSV != null)
            {
                CGT_Patchset_CSV = PersistedData.CGT_Patchset_CSV;
            }
            bool allRestored = true;
            foreach (var saved in PersistedData.ReflectionBasedOptions ?? new XmlKeyValueNode[0])
            {
                allRestored &= TrySetProperty(saved.Key, saved.Value);
            }
            return allRestored;
        }

        static CalLevels MatchLevels(IEnumerable<CalLevels> levels, CalLevelsFamily family, string mask)
        {
            return levels.FirstOrDefault(level => family != null && level.LevelFamily?.Key == family.Key && level.PatternMaskString == mask);
        }
        #endregion

        #region IEquatable, IDisposable
        public bool Equals(IOptions other)
        {
            return Compare_IOptions(this, other);
        }

        protected virtual void DisposeManaged()
        {
            PropertyChanged = null;
            ColorSpacePropertyChanged = null;
        }

        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    DisposeManaged();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
