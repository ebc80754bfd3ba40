/*
 * Layers an options set over an optional master set: each option property listed in
 * BaseOptions.OptionsProperties is routed through PropertyMapping either to a private
 * CompleteSetOptions copy or to the master IOptions. Getters read from the mapped target and
 * setters write to it by reflection, so a child sees master values for shared properties while
 * keeping its own values for the ones made local. Master change events are copied into the local
 * copy, except for isolated properties, and re-raised as this object's PropertyChanged; local
 * change events are re-raised only for properties routed locally. Instances create and track
 * children through GetChildOptions, push restored settings into them, and dispose them along with
 * themselves. When built from an IOptionsProvider, the master can be swapped at runtime, which
 * remaps shared properties and renames the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using CalAppPlatform;

namespace Cal.CalIO
{

    /// <summary>
    /// Implements the options interfaces by delegation: apart from Name, no option value is stored
    /// on the class itself, only in LocalOptions or in the master reached through PropertyMapping.
    /// </summary>
    public class OptionsMaster : IOptionParent, IOptions, IDisposable, INotifyPropertyChanged, ICalDataSourceProvider, IOptionsForIO, IEquatable<IOptions>
    {
        #region local vars
        /// <summary>
        /// Name given at construction, kept so Name can be rebuilt as "localName child of
        /// &lt;master name&gt;" whenever the provider swaps masters.
        /// </summary>
        string localName;
        /// <summary>
        /// Private full set of values owned by this instance; created once by SetupDefaultOptions
        /// and disposed with it. Properties not mapped here still get master values copied in by
        /// MasterPropertyChanged.
        /// </summary>
        CompleteSetOptions LocalOptions;
        /// <summary>
        /// Set only by the provider constructor; its OptionsChanged event is what replaces the
        /// master later.
        /// </summary>
        IOptionsProvider OptionsProvider;
        /// <summary>
        /// Backing field for MasterOptions; stays null for a root instance built with the name-only
        /// constructor.
        /// </summary>
        IOptions _MasterOptions;
        /// <summary>
        /// True while MasterPropertyChanged writes a master value into LocalOptions, so the local
        /// change handlers stay silent and the change is announced once, by MasterPropertyChanged
        /// itself.
        /// </summary>
        bool suppressLocalNotifications;
        /// <summary>
        /// Set at the end of Dispose(bool); guards the managed cleanup so it runs only once.
        /// </summary>
        bool disposedValue;
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the property-to-target routing table. Requires LocalOptions to exist and
        /// MasterOptions to be assigned already, since a null master forces every property local.
        /// Example: properties {A, B, C}, PropsToMakeLocal {B}, master M gives A→M, B→LocalOptions,
        /// C→M.
        /// </summary>
        private void SetupMappingDictionary(PropertyInfo[] PropsToMakeLocal)
        {
            // Replaced wholesale, so the table ends with one entry per property in
            // BaseOptions.OptionsProperties.
            PropertyMapping = new Dictionary<PropertyInfo, IOptions>();
            if (MasterOptions == null)
            {
                // With nothing to delegate to, the argument is ignored and all properties route to
                // LocalOptions.
                PropsToMakeLocal = BaseOptions.OptionsProperties.ToArray();
            }
            // SetupDefaultOptions must run first; otherwise local entries would map to null.
            if (LocalOptions == null)
            {
                throw new Exception("LocalOptions can't be null");
            }
            foreach (var prop in BaseOptions.OptionsProperties)
            {
                // Membership is tested against the PropertyInfo objects of
                // BaseOptions.OptionsProperties, so callers should pass those same objects (the
                // BaseOptions ...Prop members).
                if (PropsToMakeLocal.Contains(prop))
                {
                    PropertyMapping.Add(prop, LocalOptions);
                }
                else
                {
                    PropertyMapping.Add(prop, MasterOptions);
                }
            }
        }
        #endregion

        /// <summary>
        /// Current master. The setter ignores null, so once set a master can be swapped but is only
        /// cleared by Dispose through the backing field.
        /// </summary>
        protected IOptions MasterOptions
        {
            get { return _MasterOptions; }
            private set
            {
                if (value != null)
                {
                    // Old master captured before the swap so its handlers can be detached and its
                    // table entries found.
                    var oldOptions = MasterOptions;
                    if (oldOptions != null)
                    {
                        oldOptions.PropertyChanged -= MasterPropertyChanged;
                        oldOptions.ColorSpacePropertyChanged -= MasterColorSpacePropertyChanged;
                    }
                    _MasterOptions = value;
                    // From here on, master changes flow into MasterPropertyChanged and
                    // MasterColorSpacePropertyChanged.
                    MasterOptions.PropertyChanged += MasterPropertyChanged;
                    MasterOptions.ColorSpacePropertyChanged += MasterColorSpacePropertyChanged;
                    // Skipped on the first assignment in the constructors, where PropertyMapping
                    // has not been built yet.
                    if (oldOptions != null)
                    {
                        // ToList materialises the keys first because the loop body writes back
                        // into the same dictionary. Entries pointing at LocalOptions are left
                        // alone, so locally kept properties survive the swap.
                        foreach (var prop in PropertyMapping.Where(pair => pair.Value == oldOptions).Select(pair => pair.Key).ToList())
                        {
                            PropertyMapping[prop] = value;
                        }
                        // Subscribers are told about the properties that the comparison reports as
                        // different between the old and new master.
                        NotifyChildOfMasterChanged(oldOptions, MasterOptions);
                    }
                }
            }
        }
        /// <summary>
        /// Hook for subclasses; nothing happens here before the provider switches options.
        /// </summary>
        protected virtual void OptionsProvider_OptionsChanging(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Runs when the provider publishes new options: the name is rebuilt first, then the master
        /// setter rewires events and remaps shared properties.
        /// </summary>
        protected virtual void OptionsProvider_OptionsChanged(object sender, EventArgs e)
        {
            Name = localName + " child of " + OptionsProvider.Options.Name;

            MasterOptions = OptionsProvider.Options;
        }

        /// <summary>
        /// Creates LocalOptions and subscribes to its change events. Callable once; a second call
        /// throws because LocalOptions is already set.
        /// </summary>
        private void SetupDefaultOptions()
        {
            if (LocalOptions != null)
            {
                throw new ArgumentException("Variable is already initialized", nameof(LocalOptions));
            }
            LocalOptions = new CompleteSetOptions(this);
            // Local events are filtered by LocalPropetyChanged so only properties routed locally
            // are re-raised.
            LocalOptions.PropertyChanged += LocalPropetyChanged;
            LocalOptions.ColorSpacePropertyChanged += LocalColorSpacePropertyChanged;
        }

        #region Interface Methods
        /// <summary>
        /// Read from a static BaseOptions member, not through the mapping.
        /// </summary>
        public IUI_OptionsSource UI_Options 
        {
            get
            {
                return BaseOptions.UI_OptionsSource;
            }
        }
        public IRGB_XYZ_Converter TargetsConverter
        {
            // Always returns null here; the setter still forwards writes to whichever options the
            // mapping names.
            get
            {
                // as is this is primarily a templating point for all other options
                return null;
            }
            set
            {
                SetProperty(BaseOptions.TargetsConverterProp, value);
            }
        }

        /// <summary>
        /// Read-only lists like this one are fetched from the mapped target; there is no setter to
        /// route.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<CalLevels> AvailableGrayscaleLevels
        {
            get
            {
                return PropertyMapping[BaseOptions.AvailableGrayscaleLevelsProp].AvailableGrayscaleLevels;
            }
        }
        //ask the color space for the levels it supports for two and five point (external request)
        public System.Collections.ObjectModel.ReadOnlyCollection<CalLevels> AvailableGrayscaleTwoPoint
        {
            get
            {
                return PropertyMapping[BaseOptions.AvailableGrayscaleTwoPointProp].AvailableGrayscaleTwoPoint;
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<CalLevels> AvailableGrayscaleClipping
        {
            get
            {
                return PropertyMapping[BaseOptions.AvailableGrayscaleClippingProp].AvailableGrayscaleClipping;
            }
        }
        /// <summary>
        /// Typical mapped property: the getter reads from PropertyMapping's target for the matching
        /// BaseOptions property, and the setter goes through SetProperty, which writes to that same
        /// target by reflection. A write to a master-routed property changes the master, whose
        /// PropertyChanged then comes back through MasterPropertyChanged.
        /// </summary>
        public CalLevels SelectedGrayscaleLevels
        {
            get
            {
                return PropertyMapping[BaseOptions.SelectedGrayscaleLevelsProp].SelectedGrayscaleLevels;
            }
            set
            {
                SetProperty(BaseOptions.SelectedGrayscaleLevelsProp, value);
            }
        }
        // Given to the color spaces, if they use it
        public System.Collections.ObjectModel.ReadOnlyCollection<Cal.CalIO.SourceSaturationDescription> AvailableSaturationLevels
        {
            // Bypasses the mapping and always reads LocalOptions; for a child this is the local
            // copy that MasterPropertyChanged keeps in step with the master, apart from isolated
            // properties.
            get
            {
                return LocalOptions.AvailableSaturationLevels;
            }
        }
        public Cal.CalIO.SourceSaturationDescription SaturationLevels
        {
            get
            {
                return PropertyMapping[BaseOptions.SaturationLevelsProp].SaturationLevels;
            }
            set
            {
                SetProperty(BaseOptions.SaturationLevelsProp, value);
            }
        }
        /// <summary>
        /// Routed by the SaturationLevels entry, so the source comes from whichever options own the
        /// saturation levels; UseConstantSautrationLuminanceEnabled below uses the same entry.
        /// </summary>
        public IBaseSaturationSource SaturationSource
        {
            get
            {
                return PropertyMapping[BaseOptions.SaturationLevelsProp].SaturationSource;
            }
        }
        public bool UseConstantSautrationLuminance
        {
            get
            {
                return PropertyMapping[BaseOptions.UseConstantSautrationLuminanceProp].UseConstantSautrationLuminance;
            }
            set
            {
                SetProperty(BaseOptions.UseConstantSautrationLuminanceProp, value);
            }
        }
        public bool UseConstantSautrationLuminanceEnabled
        {
            get
            {
                return PropertyMapping[BaseOptions.SaturationLevelsProp].UseConstantSautrationLuminanceEnabled;
            }
        }

        public double AmbientOffset_X
        {
            get
            {
                return PropertyMapping[BaseOptions.AmbientOffset_XProp].AmbientOffset_X;
            }
            set
            {
                SetProperty(BaseOptions.AmbientOffset_XProp, value);
            }
        }
        public double AmbientOffset_Y
        {
            get
            {
                return PropertyMapping[BaseOptions.AmbientOffset_YProp].AmbientOffset_Y;
            }
            set
            {
                SetProperty(BaseOptions.AmbientOffset_YProp, value);
            }
        }
        public double AmbientOffset_Z
        {
            get
            {
                return PropertyMapping[BaseOptions.AmbientOffset_ZProp].AmbientOffset_Z;
            }
            set
            {
                SetProperty(BaseOptions.AmbientOffset_ZProp, value);
            }
        }
        /// <summary>
        /// The Fl and Unit variants share the mapping entry of AmbientOffset_Y, so they always read
        /// and write the same options object as the base value.
        /// </summary>
        public double AmbientOffset_Y_Fl
        {
            get
            {
                return PropertyMapping[BaseOptions.AmbientOffset_YProp].AmbientOffset_Y_Fl;
            }
            set
            {
                // Two-argument SetProperty: the first property chooses the target, the second is
                // the one actually written.
                SetProperty(BaseOptions.AmbientOffset_YProp, BaseOptions.AmbientOffset_Y_FlProp, value);
            }
        }
        public double AmbientOffset_Y_Unit
        {
            get
            {
                return PropertyMapping[BaseOptions.AmbientOffset_YProp].AmbientOffset_Y_Unit;
            }
            set
            {
                SetProperty(BaseOptions.AmbientOffset_YProp, BaseOptions.AmbientOffset_Y_UnitProp, value);
            }
        }

        public double ScreenOffset_x
        {
            get
            {
                return PropertyMapping[BaseOptions.ScreenOffset_xProp].ScreenOffset_x;
            }
            set
            {
                SetProperty(BaseOptions.ScreenOffset_xProp, value);
            }
        }
        public double ScreenOffset_y
        {
            get
            {
                return PropertyMapping[BaseOptions.ScreenOffset_yProp].ScreenOffset_y;
            }
            set
            {
                SetProperty(BaseOptions.ScreenOffset_yProp, value);
            }
        }
        public double ScreenOffset_Y
        {
            get
            {
                return PropertyMapping[BaseOptions.ScreenOffset_YProp].ScreenOffset_Y;
            }
            set
            {
                SetProperty(BaseOptions.ScreenOffset_YProp, value);
            }
        }
        public double GamutLevel
        {
            get
            {
                return PropertyMapping[BaseOptions.GamutLevelProp].GamutLevel;
            }
            set
            {
                SetProperty(BaseOptions.GamutLevelProp, value);
            }
        }
        /// <summary>
        /// Read from LocalOptions directly, like AvailableSaturationLevels.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<double> AvailableGamutLevels
        {
            get
            {
                return LocalOptions.AvailableGamutLevels;
            }
        }
        /// <summary>
        /// Read-only; no setter is routed for it.
        /// </summary>
        public int GamutBit
        {
            get { return PropertyMapping[BaseOptions.GamutBitProp].GamutBit; }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<CalLevels> AvailableGamutRampLevels
        {
            get
            {
                return PropertyMapping[BaseOptions.AvailableGamutRampLevelsProp].AvailableGamutRampLevels;
            }
        }
        public CalLevels SelectedGamutRampLevels
        {
            get
            {
                return PropertyMapping[BaseOptions.SelectedGamutRampLevelsProp].SelectedGamutRampLevels;
            }
            set
            {
                SetProperty(BaseOptions.SelectedGamutRampLevelsProp, value);
            }
        }
        public CalGamut GamutCoordinates
        {
            get
            {
                return PropertyMapping[BaseOptions.GamutCoordinatesProp].GamutCoordinates;
            }
            set
            {
                SetProperty(BaseOptions.GamutCoordinatesProp, value);
            }
        }
        public WhitePoints GamutWhitePoint
        {
            get
            {
                return PropertyMapping[BaseOptions.GamutWhitePointProp].GamutWhitePoint;
            }
            set
            {
                SetProperty(BaseOptions.GamutWhitePointProp, value);
            }
        }
        public double GamutWhitePoint_x
        {
            get
            {
                return PropertyMapping[BaseOptions.GamutWhitePoint_xProp].GamutWhitePoint_x;
            }
            set
            {
                SetProperty(BaseOptions.GamutWhitePoint_xProp, value);
            }
        }
        public double GamutWhitePoint_y
        {
            get
            {
                return PropertyMapping[BaseOptions.GamutWhitePoint_yProp].GamutWhitePoint_y;
            }
            set
            {
                SetProperty(BaseOptions.GamutWhitePoint_yProp, value);
            }
        }
        public double GamutWhitePoint_CCT
        {
            get
            {
                return PropertyMapping[BaseOptions.GamutWhitePoint_CCTProp].GamutWhitePoint_CCT;
            }
            set
            {
                SetProperty(BaseOptions.GamutWhitePoint_CCTProp, value);
            }
        }
        public GamutPrimarySet GamutPrimaries
        {
            get
            {
                return PropertyMapping[BaseOptions.GamutPrimariesProp].GamutPrimaries;
            }
            set
            {
                SetProperty(BaseOptions.GamutPrimariesProp, value);
            }
        }
        public bool GamutUseNativeGamma
        {
            get
            {
                return PropertyMapping[BaseOptions.GamutUseNativeGammaProp].GamutUseNativeGamma;
            }
            set
            {
                SetProperty(BaseOptions.GamutUseNativeGammaProp, value);
            }
        }


        // HistoryUI
        public int HistoryPointCount
        {
            get
            {
                return PropertyMapping[BaseOptions.HistoryPointCountProp].HistoryPointCount;
            }
            set
            {
                SetProperty(BaseOptions.HistoryPointCountProp, value);
            }
        }
        public HistoryLabelTypes HistoryPointLabel
        {
            get
            {
                return PropertyMapping[BaseOptions.HistoryPointLabelProp].HistoryPointLabel;
            }
            set
            {
                SetProperty(BaseOptions.HistoryPointLabelProp, value);
            }
        }


        public double Gamma
        {
            get
            {
                return PropertyMapping[BaseOptions.GammaProp].Gamma;
            }
            set
            {
                SetProperty(BaseOptions.GammaProp, value);
            }
        }

        public double MasteringMin
        {
            get
            {
                return PropertyMapping[BaseOptions.MasteringMinProp].MasteringMin;
            }
            set
            {
                SetProperty(BaseOptions.MasteringMinProp, value);
            }
        }
        public double MasteringMax
        {
            get
            {
                return PropertyMapping[BaseOptions.MasteringMaxProp].MasteringMax;
            }
            set
            {
                SetProperty(BaseOptions.MasteringMaxProp, value);
            }
        }

        public GammaFormulas GammaFormula
        {
            get
            {
                return PropertyMapping[BaseOptions.GammaFormulaProp].GammaFormula;
            }
            set
            {
                SetProperty(BaseOptions.GammaFormulaProp, value);
            }
        }
        public GammaFormulas ConvertToFormula
        {
            get
            {
                return PropertyMapping[BaseOptions.ConvertToFormulaProp].ConvertToFormula;
            }
            set
            {
                SetProperty(BaseOptions.ConvertToFormulaProp, value);
            }
        }

        public IGammaFormula GammaController
        {
            get
            {
                return PropertyMapping[BaseOptions.GammaControllerProp].GammaController;
            }
        }

        public CustomGammaSpline CustomGamma
        {
            get
            {
                return PropertyMapping[BaseOptions.CustomGammaProp].CustomGamma;
            }
            set
            {
                SetProperty(BaseOptions.CustomGammaProp, value);
            }
        }


        public bool UseMeasuredBlack
        {
            get
            {
                return PropertyMapping[BaseOptions.UseMeasuredBlackProp].UseMeasuredBlack;
            }
            set
            {
                SetProperty(BaseOptions.UseMeasuredBlackProp, value);
            }
        }
        public bool AdjustBlackToTarget
        {
            get
            {
                return PropertyMapping[BaseOptions.AdjustBlackToTargetProp].AdjustBlackToTarget;
            }
            set
            {
                SetProperty(BaseOptions.AdjustBlackToTargetProp, value);
            }
        }
        public double BlackLevelTarget
        {
            get
            {
                return PropertyMapping[BaseOptions.BlackLevelTargetProp].BlackLevelTarget;
            }
            set
            {
                SetProperty(BaseOptions.BlackLevelTargetProp, value);
            }
        }
        public double BlackLevelTargetFl
        {
            get
            {
                return PropertyMapping[BaseOptions.BlackLevelTargetProp].BlackLevelTargetFl;
            }
            set
            {
                SetProperty(BaseOptions.BlackLevelTargetProp, BaseOptions.BlackLevelTargetFlProp, value);
            }
        }
        public double BlackLevelTargetUnit
        {
            get
            {
                return PropertyMapping[BaseOptions.BlackLevelTargetProp].BlackLevelTargetUnit;
            }
            set
            {
                SetProperty(BaseOptions.BlackLevelTargetProp, BaseOptions.BlackLevelTargetUnitProp, value);
            }
        }
        public bool UseMeasuredWhite
        {
            get
            {
                return PropertyMapping[BaseOptions.UseMeasuredWhiteProp].UseMeasuredWhite;
            }
            set
            {
                SetProperty(BaseOptions.UseMeasuredWhiteProp, value);
            }
        }
        public double WhiteLevelTarget
        {
            get
            {
                return PropertyMapping[BaseOptions.WhiteLevelTargetProp].WhiteLevelTarget;
            }
            set
            {
                SetProperty(BaseOptions.WhiteLevelTargetProp, value);
            }
        }
        public double WhiteLevelTargetFl
        {
            get
            {
                return PropertyMapping[BaseOptions.WhiteLevelTargetProp].WhiteLevelTargetFl;
            }
            set
            {
                SetProperty(BaseOptions.WhiteLevelTargetProp , BaseOptions.WhiteLevelTargetFlProp, value);
            }
        }
        public double WhiteLevelTargetUnit
        {
            get
            {
                return PropertyMapping[BaseOptions.WhiteLevelTargetProp].WhiteLevelTargetUnit;
            }
            set
            {
                SetProperty(BaseOptions.WhiteLevelTargetProp, BaseOptions.WhiteLevelTargetUnitProp, value);
            }
        }
        public double DisplaySurround
        {
            get
            {
                return PropertyMapping[BaseOptions.DisplaySurroundProp].DisplaySurround;
            }
            set
            {
                SetProperty(BaseOptions.DisplaySurroundProp, value);
            }
        }
        public double DisplaySurroundFl
        {
            get
            {
                return PropertyMapping[BaseOptions.DisplaySurroundProp].DisplaySurroundFl;
            }
            set
            {
                SetProperty(BaseOptions.DisplaySurroundProp, BaseOptions.DisplaySurroundFlProp, value);
            }
        }
        public double DisplaySurroundUnit
        {
            get
            {
                return PropertyMapping[BaseOptions.DisplaySurroundProp].DisplaySurroundUnit;
            }
            set
            {
                SetProperty(BaseOptions.DisplaySurroundProp , BaseOptions.DisplaySurroundUnitProp, value);
            }
        }

        public bool IsVideoLevels
        {
            get
            {
                return PropertyMapping[BaseOptions.IsVideoLevelsProp].IsVideoLevels;
            }
            set
            {
                SetProperty(BaseOptions.IsVideoLevelsProp, value);
            }
        }
        /// <summary>
        /// Enable flags such as this one read LocalOptions directly, ignoring the mapping.
        /// </summary>
        public bool IsVideoLevelsOptionEnabled
        {
            get
            {
                return LocalOptions.IsVideoLevelsOptionEnabled;
            }
        }
        public bool Is8Bit
        {
            get
            {
                return PropertyMapping[BaseOptions.Is8BitProp].Is8Bit;
            }
            set
            {
                SetProperty(BaseOptions.Is8BitProp, value);
            }
        }
        public bool BitDepthOptionEnabled
        {
            get
            {
                return LocalOptions.BitDepthOptionEnabled;
            }
        }
        /// <summary>
        /// Read-only level, taken from whichever options own BlackLevel in the mapping.
        /// </summary>
        public int BlackLevel
        {
            get
            {
                return PropertyMapping[BaseOptions.BlackLevelProp].BlackLevel;
            }
        }
        public int WhiteLevel
        {
            get
            {
                return PropertyMapping[BaseOptions.WhiteLevelProp].WhiteLevel;
            }
        }

        public bool CC_IncludeBlack
        {
            get
            {
                return PropertyMapping[BaseOptions.CC_IncludeBlackProp].CC_IncludeBlack;
            }
            set
            {
                SetProperty(BaseOptions.CC_IncludeBlackProp, value);
            }
        }
        public bool CC_IncludeClassic
        {
            get
            {
                return PropertyMapping[BaseOptions.CC_IncludeClassicProp].CC_IncludeClassic;
            }
            set
            {
                SetProperty(BaseOptions.CC_IncludeClassicProp, value);
            }
        }
        public bool CC_IncludeFullSat
        {
            get
            {
                return PropertyMapping[BaseOptions.CC_IncludeFullSatProp].CC_IncludeFullSat;
            }
            set
            {
                SetProperty(BaseOptions.CC_IncludeFullSatProp, value);
            }
        }
        public bool CC_IncludeSG
        {
            get
            {
                return PropertyMapping[BaseOptions.CC_IncludeSGProp].CC_IncludeSG;
            }
            set
            {
                SetProperty(BaseOptions.CC_IncludeSGProp, value);
            }
        }
        public bool CC_IncludeVideo
        {
            get
            {
                return PropertyMapping[BaseOptions.CC_IncludeVideoProp].CC_IncludeVideo;
            }
            set
            {
                SetProperty(BaseOptions.CC_IncludeVideoProp, value);
            }
        }
        public bool CC_IncludeCustom
        {
            get
            {
                return PropertyMapping[BaseOptions.CC_IncludeCustomProp].CC_IncludeCustom;
            }
            set
            {
                SetProperty(BaseOptions.CC_IncludeCustomProp, value);
            }
        }
        public bool CC_IncludeComponentColors
        {
            get
            {
                return PropertyMapping[BaseOptions.CC_IncludeComponentColorsProp].CC_IncludeComponentColors;
            }
            set
            {
                SetProperty(BaseOptions.CC_IncludeComponentColorsProp, value);
            }
        }
        public System.Collections.ObjectModel.ReadOnlyCollection<CustomColorDefinitionSet> CC_AvailableCustomSets
        {
            get
            {
                return PropertyMapping[BaseOptions.CC_AvailableCustomSetsProp].CC_AvailableCustomSets;
            }
        }
        public CustomColorDefinitionSet CC_CustomSet
        {
            get
            {
                return PropertyMapping[BaseOptions.CC_CustomSetProp].CC_CustomSet;
            }
            set
            {
                SetProperty(BaseOptions.CC_CustomSetProp, value);
            }
        }
        /// <summary>
        /// Both accessors use the CGT_MDFF_FileProp entry: the setter writes the value into that
        /// property of the mapped options, and the getter reads CGT_Patchset_CSV from those same
        /// options.
        /// </summary>
        public string CGT_Patchset_CSV
        {
            get
            {
                return PropertyMapping[BaseOptions.CGT_MDFF_FileProp].CGT_Patchset_CSV;
            }
            set
            {
                SetProperty(BaseOptions.CGT_MDFF_FileProp, value);
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<RunType> AvailableUniformityRunTypes
        {
            get
            {
                return LocalOptions.AvailableUniformityRunTypes;
            }
        }
        public RunType UniformityRunType
        {
            get
            {
                return PropertyMapping[BaseOptions.UniformityRunTypeProp].UniformityRunType;
            }
            set
            {
                SetProperty(BaseOptions.UniformityRunTypeProp, value);
            }
        }
        public int UniformityRows
        {
            get
            {
                return PropertyMapping[BaseOptions.UniformityRowsProp].UniformityRows;
            }
            set
            {
                SetProperty(BaseOptions.UniformityRowsProp, value);
            }
        }
        public int UniformityColumns
        {
            get
            {
                return PropertyMapping[BaseOptions.UniformityColumnsProp].UniformityColumns;
            }
            set
            {
                SetProperty(BaseOptions.UniformityColumnsProp, value);
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<CubeDescription_XML> AvailableCubeDescriptions
        {
            get
            {
                return PropertyMapping[BaseOptions.AvailableCubeDescriptionsProp].AvailableCubeDescriptions;
            }
        }
        public CubeDescription_XML SelectedCubeDescription
        {
            get
            {
                return PropertyMapping[BaseOptions.SelectedCubeDescriptionProp].SelectedCubeDescription;
            }
            set
            {
                SetProperty(BaseOptions.SelectedCubeDescriptionProp, value);
            }
        }
        public ICubeDescription SelectedCubeController
        {
            get
            {
                return PropertyMapping[BaseOptions.SelectedCubeControllerProp].SelectedCubeController;
            }
        }

        /// <summary>
        /// Set at construction and when the provider swaps masters; child names take the form
        /// "&lt;localName&gt; child of &lt;master name&gt;".
        /// </summary>
        public string Name
        {
            get;
            private set;
        }




        /// <summary>
        /// Passes this instance, not LocalOptions, to BaseOptions.SetOptionsFromTarget.
        /// </summary>
        public void SetFromTargets(FullColorspaceTargets targets)
        {
            BaseOptions.SetOptionsFromTarget(this, targets);
        }
        #endregion

        /// <summary>
        /// Routing table: one entry per options property, valued either LocalOptions or the current
        /// master. Public for reading, but only reassigned inside this class.
        /// </summary>
        public Dictionary<PropertyInfo, IOptions> PropertyMapping { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangedEventHandler ColorSpacePropertyChanged;

        #region protected methods and variables
        /// <summary>
        /// Lock taken for adds and removes on allOptions.
        /// </summary>
        object syncRoot = new object();
        /// <summary>
        /// Properties whose master changes are not copied into LocalOptions; empty unless a child
        /// constructor supplies a list.
        /// </summary>
        PropertyInfo[] PropsToIsolate = new PropertyInfo[0];
        /// <summary>
        /// Children created through GetChildOptions; entries leave when a child raises Disposed.
        /// </summary>
        List<OptionsMaster> allOptions = new List<OptionsMaster>();
        #endregion



        /// <summary>
        /// Root constructor: no master, so SetupMappingDictionary routes every property to
        /// LocalOptions and the instance stands alone.
        /// </summary>
        public OptionsMaster(string name)
        {
            localName = name;
            Name = name;
            SetupDefaultOptions();
            SetupMappingDictionary(BaseOptions.OptionsProperties.ToArray());
        }

        /// <summary>
        /// Child bound to a provider. Order matters: MasterOptions is assigned before
        /// SetupMappingDictionary, which treats a null master as all local, and LocalOptions must
        /// exist before the mapping is built.
        /// </summary>
        public OptionsMaster(string name, IOptionsProvider optionsProvider, PropertyInfo[] PropsToMakeLocal, PropertyInfo[] PropsToIsolate)
        {
            localName = name;
            Name = localName + " child of " + optionsProvider.Options.Name;
            OptionsProvider = optionsProvider;
            // These provider events let the master be swapped later; they are detached in Dispose.
            OptionsProvider.OptionsChanging += OptionsProvider_OptionsChanging;
            OptionsProvider.OptionsChanged += OptionsProvider_OptionsChanged;
            MasterOptions = optionsProvider.Options;
            SetupDefaultOptions();
            SetupMappingDictionary(PropsToMakeLocal);

            // Assigned after the master subscription, so until this line isolation checks see the
            // empty default list.
            this.PropsToIsolate = PropsToIsolate;

            // Seeds local values from the master so properties made local start equal to the
            // master's current settings.
            LocalOptions.CopyFrom(MasterOptions);
        }

        /// <summary>
        /// Child bound directly to a master options object with no provider; OptionsProvider stays
        /// null, so the provider handlers that swap masters are never attached.
        /// </summary>
        public OptionsMaster(string name, IOptions optionMaser, PropertyInfo[] PropsToMakeLocal, PropertyInfo[] PropsToIsolate)
        {
            localName = name;
            Name = localName + " child of " + optionMaser.Name;
            MasterOptions = optionMaser;
            SetupDefaultOptions();
            SetupMappingDictionary(PropsToMakeLocal);

            this.PropsToIsolate = PropsToIsolate;

            LocalOptions.CopyFrom(MasterOptions);
        }


        /// <summary>
        /// Child that routes every property to this instance and isolates none.
        /// </summary>
        public IOptionParent GetChildOptions(string name)
        {
            return GetChildOptions(name, new PropertyInfo[0], new PropertyInfo[0]);
        }

        /// <summary>
        /// Creates a child whose master is this instance, tracks it in allOptions and removes it
        /// again when it raises Disposed.
        /// </summary>
        public IOptionParent GetChildOptions(string name, IEnumerable<PropertyInfo> PropsToMakeLocal, IEnumerable<PropertyInfo> PropsToIsolate)
        {
            var newOptions = new OptionsMaster(name, this, PropsToMakeLocal.ToArray(), PropsToIsolate.ToArray());
            newOptions.Disposed += newOptions_Disposed;
            AddIOOptions(newOptions);
            return newOptions;
        }

        /// <summary>
        /// Handler for a child's Disposed event; senders that are not OptionsMaster are ignored.
        /// </summary>
        private void newOptions_Disposed(object sender, EventArgs e)
        {
            var options = sender as OptionsMaster;
            if (options != null)
            {
                RemoveIOOptions(options);
            }
        }

        /// <summary>
        /// Adds a child under the lock shared with RemoveIOOptions.
        /// </summary>
        void AddIOOptions(OptionsMaster newOption)
        {
            lock (syncRoot)
            {
                allOptions.Add(newOption);
            }
        }
        /// <summary>
        /// Removing a child that is not in the list does nothing.
        /// </summary>
        void RemoveIOOptions(OptionsMaster oldOption)
        {
            lock (syncRoot)
            {
                if (allOptions.Contains(oldOption))
                {
                    allOptions.Remove(oldOption);
                }
            }
        }

        /// <summary>
        /// Number of children registered through GetChildOptions and not yet disposed.
        /// </summary>
        public int RegisteredOptionsCount
        {
            get { return allOptions.Count; }
        }

        /// <summary>
        /// Exposes the private local copy within the assembly.
        /// </summary>
        internal IOptions DefaultOptions { get { return LocalOptions; } }

        #region Events

        /// <summary>
        /// Raises PropertyChanged with this instance as sender; the handler is copied to a local
        /// first so a concurrent unsubscribe cannot null it between check and call.
        /// </summary>
        void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Same pattern for ColorSpacePropertyChanged.
        /// </summary>
        void OnLocalColorSpacePropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = ColorSpacePropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Starts from LocalOptions' own save data, then adds a name/string pair for every readable
        /// and writable property not in NonGenericSaveProps.
        /// </summary>
        public XML_Options_Data GetSerializedData()
        {
            XML_Options_Data returnValue = LocalOptions.GetSerializedData();

            List<XmlKeyValueNode> tempNonGenericProps = new List<XmlKeyValueNode>();
            foreach (var tempProp in BaseOptions.OptionsProperties)
            {
                if (!LocalOptions.NonGenericSaveProps.Contains(tempProp))
                {
                    if (tempProp.CanWrite && tempProp.CanRead)
                    {
                        //generic approach
                        var prop = tempProp;

                        // Read from this instance, not LocalOptions, so a child saves the master's
                        // value for properties routed to the master.
                        var t = prop.GetValue(this, new Object[] { });

                        XmlKeyValueNode savedValue = new XmlKeyValueNode();
                        savedValue.Key = prop.Name;
                        // Converted to text by Utility.GetStringFromNative using the declared
                        // property type, keyed by the property name.
                        var savedString = Utility.GetStringFromNative(t, prop.PropertyType);
                        savedValue.Value = savedString;
                        tempNonGenericProps.Add(savedValue);
                    }
                }
            }
            returnValue.ReflectionBasedOptions = tempNonGenericProps.ToArray();

            return returnValue;
        }
        /// <summary>
        /// Restores into LocalOptions only; on success the restored values are pushed to children
        /// that keep those properties locally. Returns false without touching children when
        /// LocalOptions rejects the data.
        /// </summary>
        public bool RestoreSerializedData(XML_Options_Data PersistedData)
        {
            if (LocalOptions.RestoreSerializedData(PersistedData))
            {
                ResetChildrenToCurrentOptions();
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Copies each writable property value of this instance into every child whose mapping for
        /// that property is not this instance, meaning the child keeps its own copy. Children
        /// routed to this instance already read the restored value directly.
        /// </summary>
        public void ResetChildrenToCurrentOptions()
        {
            foreach (var tempProp in BaseOptions.OptionsProperties)
            {
                if (tempProp.CanWrite)
                {
                    foreach (var tempOption in allOptions)
                    {
                        if (tempOption.PropertyMapping[tempProp] != this)
                        {
                            // Written through the child's public setter, so it passes through the
                            // child's SetProperty and lands in the child's LocalOptions.
                            tempProp.SetValue(tempOption, tempProp.GetValue(this, new object[] { }), new object[] { });
                        }
                    }
                }
            }
        }
        #endregion

        #region Set and Get Properties

        /// <summary>
        /// Finds the property by name in the mapping and delegates parsing and storing to the
        /// mapped options. PropertyChanged is raised whether or not the target handled it; an
        /// unknown name returns false without raising anything.
        /// </summary>
        public bool TrySetProperty(string propertyName, string value)
        {
            var prop = PropertyMapping.FirstOrDefault(
                propPair => propPair.Key.Name == propertyName).Key;

            if (prop != null)
            {
                bool handled = PropertyMapping[prop].TrySetProperty(propertyName, value);
                OnPropertyChanged(propertyName);
                return handled;
            }

            return false;
        }
        public string[] PropertyNames
        {
            get
            {
                return LocalOptions.PropertyNames;
            }
        }
        /// <summary>
        /// For names that BaseOptions does not resolve to a PropertyInfo, falls back to the master,
        /// or to LocalOptions for a root; otherwise asks whichever options the mapping names.
        /// </summary>
        public IFieldValue GetPropertyValue(string propertyName)
        {
            IOptions select = MasterOptions ?? (IOptions)LocalOptions;
            var tempProp = BaseOptions.PropertyInfo_For_PropertyName(propertyName);
            if (tempProp != null)
            {
                select = PropertyMapping[tempProp];
            }
            return select.GetPropertyValue(propertyName);
        }

        #endregion

        #region Master Options
        /// <summary>
        /// Called after a master swap so bindings can refresh values that now come from a different
        /// object.
        /// </summary>
        void NotifyChildOfMasterChanged(IOptions oldOptions, IOptions newOptions)
        {
            foreach (var prop in BaseOptions.OptionsProperties)
            {
                if (prop.GetValue(oldOptions, null) != prop.GetValue(newOptions, null))
                {
                    OnPropertyChanged(prop.Name);
                }
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Copies a master change into LocalOptions so the local copy stays current even for
        /// master-routed properties, then re-raises the change. Names that match no options
        /// property, and isolated properties, are dropped entirely.
        /// </summary>
        void MasterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var tempProp = BaseOptions.OptionsProperties.FirstOrDefault(
                        prop => prop.Name == e.PropertyName);
            if (tempProp != null && !PropsToIsolate.Contains(tempProp))
            {
                var masterValue = tempProp.GetValue(sender, new object[] { });
                // Local change events are muted during the copy except for IsVideoLevels; if
                // LocalOptions raises that change and IsVideoLevels is routed locally,
                // LocalPropetyChanged forwards it in addition to the re-raise below.
                suppressLocalNotifications = (e.PropertyName != nameof(IsVideoLevels));
                SetLocalProperty(tempProp, masterValue);
                suppressLocalNotifications = false;
                // Raised for every non-isolated property, whichever way it is routed.
                OnPropertyChanged(e.PropertyName);
            }
        }
        /// <summary>
        /// Color space change events from the master are passed on without filtering or copying.
        /// </summary>
        void MasterColorSpacePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnLocalColorSpacePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Forwards local changes only for properties whose mapping points at LocalOptions; changes
        /// to the local shadow copy of a master-routed property are announced by
        /// MasterPropertyChanged instead.
        /// </summary>
        void LocalPropetyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (suppressLocalNotifications)
            {
                return;
            }
            var tempProp = BaseOptions.OptionsProperties.FirstOrDefault(
            prop => prop.Name == e.PropertyName);
            if (tempProp != null)
            {
                if (PropertyMapping[tempProp] == sender)
                {
                    OnPropertyChanged(e.PropertyName);
                }
            }
        }
        /// <summary>
        /// Same mapping filter as LocalPropetyChanged, applied to color space events.
        /// </summary>
        void LocalColorSpacePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (suppressLocalNotifications)
            {
                return;
            }
            var tempProp = BaseOptions.OptionsProperties.FirstOrDefault(
                prop => prop.Name == e.PropertyName);
            if (tempProp != null)
            {
                if (PropertyMapping[tempProp] == sender)
                {
                    OnLocalColorSpacePropertyChanged(e.PropertyName);
                }
            }
            // This key is forwarded regardless of the mapping check above.
            if (e.PropertyName == "FullColorspaceTargetsUpdateKey")
            {
                OnLocalColorSpacePropertyChanged(e.PropertyName);
            }
        }
        #endregion

        #region private helpers
        /// <summary>
        /// Children that keep a given property locally, those whose mapping for it does not point
        /// at this instance.
        /// </summary>
        List<OptionsMaster> GetCompleteSettableOptions(PropertyInfo forProperty)
        {
            return allOptions.Where(option => option.PropertyMapping[forProperty] != this).ToList();
        }

        /// <summary>
        /// Writes a value to whichever options own the property; read-only properties are silently
        /// skipped. UIServices.SetBusyState is called before the write.
        /// </summary>
        private void SetProperty(PropertyInfo prop, object value)
        {
            if (prop.CanWrite)
            {
                UIServices.SetBusyState();
                var arg = prop.GetValue(PropertyMapping[prop], new Object[] { });
                prop.SetValue(PropertyMapping[prop], value, new Object[] { });
            }
        }
        /// <summary>
        /// Used for derived views such as the Fl and Unit variants: mappingProperty picks the
        /// target, valueProperty is written. The write is skipped if valueProperty is read-only.
        /// </summary>
        private void SetProperty(PropertyInfo mappingProperty, PropertyInfo valueProperty, object value)
        {
            if (valueProperty.CanWrite)
            {
                valueProperty.SetValue(PropertyMapping[mappingProperty], value, new Object[] { });
            }
        }

        /// <summary>
        /// Writes straight into LocalOptions regardless of the mapping; used to mirror master
        /// changes.
        /// </summary>
        private void SetLocalProperty(PropertyInfo prop, object value)
        {
            if (prop.CanWrite)
            {
                var arg = prop.GetValue(LocalOptions, new Object[] { });
                prop.SetValue(LocalOptions, value, new Object[] { });
            }
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// Raised at the start of Dispose; parents use it to drop the child from allOptions.
        /// </summary>
        public event EventHandler Disposed;
        protected virtual void Dispose(bool disposing)
        {

            // Raised before the disposed check; after the first call the handlers are cleared
            // below, so later calls raise nothing.
            OnDisposed();
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Each child's Disposed handler is detached before disposing it, so the child
                    // cannot call RemoveIOOptions and modify allOptions while this loop enumerates
                    // it.
                    foreach (var tempOption in allOptions)
                    {
                        tempOption.Disposed -= newOptions_Disposed;
                        tempOption.Dispose();
                    }
                    allOptions.Clear();

                    // Uses the field rather than the MasterOptions setter, because the setter
                    // ignores null.
                    if (_MasterOptions != null)
                    {
                        _MasterOptions.PropertyChanged -= MasterPropertyChanged;
                        _MasterOptions.ColorSpacePropertyChanged -= MasterColorSpacePropertyChanged;
                        _MasterOptions = null;
                    }
                    if (OptionsProvider != null)
                    {
                        OptionsProvider.OptionsChanging -= OptionsProvider_OptionsChanging;
                        OptionsProvider.OptionsChanged -= OptionsProvider_OptionsChanged;
                        OptionsProvider = null;
                    }
                    // LocalOptions is owned, so it is disposed here; the master and provider are
                    // only unsubscribed.
                    if (LocalOptions != null)
                    {
                        LocalOptions.PropertyChanged -= LocalPropetyChanged;
                        LocalOptions.ColorSpacePropertyChanged -= LocalColorSpacePropertyChanged;
                        LocalOptions.Dispose();
                    }
                }
            }
            // Event fields are cleared on every path, including the finalizer path where managed
            // cleanup is skipped.
            PropertyChanged = null;
            ColorSpacePropertyChanged = null;
            Disposed = null;
            disposedValue = true;
        }
        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Stops the finalizer from running Dispose(false) after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        private void OnDisposed()
        {
            EventHandler handler = Disposed;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Finalizer path: skips managed cleanup but still raises Disposed if handlers remain and
        /// clears the events.
        /// </summary>
        ~OptionsMaster()
        {
            Dispose(false);
        }
        #endregion



        #region IEquatable<IOptions> Implementation
        /// <summary>
        /// Equality is delegated to BaseOptions.Compare_IOptions, shared by both Equals overloads
        /// and the operators.
        /// </summary>
        public bool Equals(IOptions other)
        {
            return BaseOptions.Compare_IOptions(this, other);
        }

        /// <summary>
        /// These overloads apply only when both operands are statically typed OptionsMaster;
        /// comparisons through IOptions references elsewhere in this class remain reference
        /// comparisons.
        /// </summary>
        public static bool operator ==(OptionsMaster option1, OptionsMaster option2)
        {
            return BaseOptions.Compare_IOptions(option1, option2);
        }

        public static bool operator !=(OptionsMaster option1, OptionsMaster option2)
        {
            return !(option1 == option2);
        }

        public override bool Equals(object obj)
        {
            return BaseOptions.Compare_IOptions(this, obj as IOptions);
        }

        /// <summary>
        /// Hashes the LocalOptions instance, which is created once per object.
        /// </summary>
        public override int GetHashCode()
        {
            return LocalOptions.GetHashCode();
        }
        #endregion


        #region Inner Classes
        /// <summary>
        /// Concrete BaseOptions used as each OptionsMaster's private store; it adds an owner link
        /// for naming and exposes NonGenericSaveProps and the default save data.
        /// </summary>
        protected class CompleteSetOptions : BaseOptions
        {

            public CompleteSetOptions(OptionsMaster owner)
            {
                this.Owner = owner;
            }
            //BaseOptions owner shares this value, and should be the same as the owner class
            OptionsMaster Owner;
            /// <summary>
            /// Derived from the owner's current Name, so it follows the owner when the provider
            /// renames it.
            /// </summary>
            public override string Name
            {
                get
                {
                    return "Backing Options for " + Owner.Name;
                }
            }

            /// <summary>
            /// Makes the protected default save data available to the owner.
            /// </summary>
            public XML_Options_Data GetManualOnlyData()
            {
                return GetDefaultSaveData();
            }

            /// <summary>
            /// Properties BaseOptions saves itself; GetSerializedData skips them in its reflection
            /// pass.
            /// </summary>
            public System.Collections.ObjectModel.ReadOnlyCollection<PropertyInfo> NonGenericSaveProps { get { return nonGenericSaveProps; } }

            /// <summary>
            /// Finalizer calls the inherited Dispose(false).
            /// </summary>
            ~CompleteSetOptions()
            {
                Dispose(false);
            }
            #region IDisposable Support
            /// <summary>
            /// Clears the back-reference to the owner before the base cleanup runs.
            /// </summary>
            protected override void DisposeManaged()
            {
                Owner = null;
                base.DisposeManaged();
            }
            #endregion
        }
        #endregion

    }
}
