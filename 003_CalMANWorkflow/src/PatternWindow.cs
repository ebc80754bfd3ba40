/*
 * Mirrors the pattern currently sent to a source, so that it can be shown. Four dependency
 * properties are bound through the child context to the calibration context: the last pattern, the
 * gamut options, the ICC flag and the virtual 3D LUT. Each new non-null pattern is classified by
 * its meta command, or by its type, into PatternWindowType, which raises PropertyChanged when it
 * changes. An expand-levels checkbox follows the app's UI preference, while the calibration
 * checkbox is restored from saved data.
 */
using CalAppPlatform;
using System.ComponentModel;
using Cal.CalIO;
using CalBinding;

namespace CalMAN_Workflow
{
    public class PatternWindow : ChildWindow, IPatternControlContainer, INotifyPropertyChanged
    {
        public static readonly SimpleDependencyProperty UseICCProperty = SimpleDependencyProperty.Register("UseICC", typeof(bool), typeof(PatternWindow), null, null);
        public static readonly SimpleDependencyProperty GamutOptionsProperty = SimpleDependencyProperty.Register("GamutOptions", typeof(IOptions), typeof(PatternWindow), null, null);

        /// <summary>
        /// The default is an 8-bit RGB pattern, so CurrentPattern is never null before a binding
        /// supplies a value.
        /// </summary>
        public static SimpleDependencyProperty CurrentPatternProperty = SimpleDependencyProperty.Register("CurrentPattern", typeof(ISourcePattern), typeof(PatternWindow), new PropertyChangedCallback(UpdateSelectedItemCallback), null, new RGB_SourcePattern() { Is8Bit = true});
        public static SimpleDependencyProperty CurrentVirtualLUTProperty = SimpleDependencyProperty.Register("CurrentVirtualLUT", typeof(PatternAdaptive3D_Spline), typeof(PatternWindow), null, null);

        public CheckBoxProperty ExpandLevelsProp { get { return _ExpandLevelsProp; } }
        public CheckBoxProperty IsForCalibration { get { return _IsForCalibration; } }

        private CheckBoxProperty _ExpandLevelsProp = new CheckBoxProperty(CheckBoxTypes.EXPANDPATTERN);
        private CheckBoxProperty _IsForCalibration = new CheckBoxProperty(CheckBoxTypes.ISFORCALIBRATION);

        public PatternWindow(ChildWindowBaseVM childContext, DataHistoryReportPageBase parent, ChildWindowSaved saveData) : base(childContext, ChildWindowTypes.PATTERN_WINDOW, parent, saveData, new ChartSubType[1], new RunType[] { RunType.WF_7 })
        {
            // Expand-levels follows the app settings and is never restored from the window's saved
            // data.
            ExpandLevelsProp.SetBinding(CheckBoxProperty.IsRequestedProperty, new Binding("UI_Preferences.ExpandPatterns") {Source = childContext.TheAppContext.CurrentAppSettings });

            // Expand the patterns
            CheckBoxProps.CheckBoxes.Add(ExpandLevelsProp);

            CheckBoxProps.CheckBoxes.Add(IsForCalibration);
            // The calibration checkbox is restored after it joins the checkbox list.
            IsForCalibration.RestoreData(saveData);

            // Every binding path goes through ChildCalContext, so a context switch updates all
            // four properties.
            SetBinding(CurrentPatternProperty, new Binding("ChildCalContext.SourceResponse.LastPattern") { Source = childWindowContext });
            SetBinding(GamutOptionsProperty, new Binding("ChildCalContext.Options") { Source = childWindowContext });
            SetBinding(UseICCProperty, new Binding("ChildCalContext.SourceResponse.ICC_PatternsEnabled") { Source = childWindowContext });
            SetBinding(CurrentVirtualLUTProperty, new Binding("ChildCalContext.DisplayResponse.Pattern3DLUT") { Source = childWindowContext });
        }

        public bool UseICC
        {
            get { return (bool)GetValue(UseICCProperty); }
            set { SetValue(UseICCProperty, value); }
        }

        public IOptions GamutOptions
        {
            get { return (IOptions)GetValue(GamutOptionsProperty); }
            set { SetValue(GamutOptionsProperty, value); }
        }

        public ISourcePattern CurrentPattern
        {
            get { return (ISourcePattern)GetValue(CurrentPatternProperty); }
            set { SetValue(CurrentPatternProperty, value); }
        }

        public PatternAdaptive3D_Spline CurrentVirtualLUT
        {
            get { return (PatternAdaptive3D_Spline)GetValue(CurrentVirtualLUTProperty); }
            set { SetValue(CurrentVirtualLUTProperty, value); }
        }

        private static void UpdateSelectedItemCallback(SimpleDependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PatternWindow).UpdateSeletedItem(e);
        }

        private PatternWindowTypes _PatternWindowType;
        public PatternWindowTypes PatternWindowType
        {
            get {
                return _PatternWindowType;
            }
            // Only classification sets this value, and it notifies only when the type actually
            // changes.
            private set
            {
                if (value != _PatternWindowType)
                {
                    _PatternWindowType = value;
                    OnPropertyChanged("PatternWindowType");
                }
            }
        }

        private void UpdateSeletedItem(DependencyPropertyChangedEventArgs e)
        {
            // No pattern (none shown yet) leaves the view as it is.
            var pattern = e.NewValue as ISourcePattern;
            if (pattern == null)
                return;

            // Exact commands are matched first: "CONTRAST" and "BRIGHTNESS" map to Brightness, and
            // "COLOR" and "TINT" map to Tint; a null command falls to the default branch.
            switch( pattern.MetaCommand )
            {
                case "CONTRAST":
                case "BRIGHTNESS":
                    PatternWindowType = PatternWindowTypes.Brightness;
                    break;

                case "GRADIENT":
                    PatternWindowType = PatternWindowTypes.Gradient;
                    break;

                case "COLOR":
                case "TINT":
                    PatternWindowType = PatternWindowTypes.Tint;
                    break;

                case "BRIGHTNESS_RAMP":
                    PatternWindowType = PatternWindowTypes.BrightnessRamp;
                    break;

                case "DV_CHECK":
                    PatternWindowType = PatternWindowTypes.Image;
                    break;

                default:
                    // The type check comes before the text checks, so an ANSI pattern is ANSI
                    // whatever its command says.
                    if (pattern is Cal.CalIO.ANSI_Pattern)
                    {
                        PatternWindowType = PatternWindowTypes.ANSI;
                    }
                    else if (pattern.MetaCommand != null)
                    {
                        // The substring tests run in order: "X_USER_1" gives Image, "CCRA_5" gives
                        // CCRA, "WHITE" gives RGB, and a command containing both markers gives
                        // Image.
                        if (pattern.MetaCommand.Contains("X_USER"))
                        {
                            PatternWindowType = PatternWindowTypes.Image;
                        }
                        else if (pattern.MetaCommand.Contains("CCRA_"))
                        {
                            PatternWindowType = PatternWindowTypes.CCRA;
                        }
                        else
                        {
                            PatternWindowType = PatternWindowTypes.RGB;
                        }
                    }
                    else
                    {
                        // A non-ANSI pattern with no command is treated as a plain RGB pattern.
                        PatternWindowType = PatternWindowTypes.RGB;
                    }
                    break;
            }
        }

        public HDRMetadataModes MetadataMode
        {
            get
            {
                // This is read live from the current context on every get, so it is not a
                // dependency property and raises no change notification.
                var calContext = childWindowContext.ChildCalContext as CalContext;
                return calContext.SourceResponse.HDRMetaDataMode;
            }
        }
    }
}
