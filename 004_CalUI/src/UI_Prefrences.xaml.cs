/*
 * Preferences panel that switches between the four sections set by its click handlers through
 * PanelMode. It exposes the configuration manager and colorspace options, browses for workflow and
 * report files, reads ambient meter offsets and shows the xy chromaticity of a chosen illuminant.
 * The control is its own DataContext and also raises PropertyChanged, so XAML binds both to its
 * dependency properties and to plain properties such as PanelMode, illum_x and illum_y. Assigning
 * MainAppContext notifies ConfigManager, and changing the illuminant or the CMF selection
 * recomputes illum_x and illum_y through UpdateIlluminate.
 */
using CalMAN_Workflow;
using Cal.CalIO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for UI_Prefrences.xaml
    /// </summary>
    public partial class UI_Prefrences : UserControl, System.ComponentModel.INotifyPropertyChanged, IConfingPanel
    {
        /// <summary>
        /// The section shown first; ShowHelp picks its help topic from this value.
        /// </summary>
        private PreferencesPanelModes _PanelMode = PreferencesPanelModes.WorkflowBasic;
        private double _illum_x;
        private double _illum_y;
        /// <summary>
        /// The illuminant used until the user chooses another; the constructor already converts it,
        /// so illum_x and illum_y start filled.
        /// </summary>
        private IlluminatTypes _CurrentIlluminate = Cal.CalIO.IlluminatTypes.D65;

        public UI_Prefrences()
        {
            InitializeComponent();
            LumaUnitsSelector.ItemsSource = Enum.GetValues(typeof(LumaUnits));

            var values = Enum.GetValues(typeof(StimulusUnits));
            List<StimulusUnits> stimulusChoices = new List<StimulusUnits>();
            foreach (var item in values)
            {
                stimulusChoices.Add((StimulusUnits)item);
            }
            // None and LevelDAC are dropped, so they cannot be chosen as stimulus units here,
            // while LumaUnits above keeps every value.
            stimulusChoices.Remove(StimulusUnits.None);
            stimulusChoices.Remove(StimulusUnits.LevelDAC);

            StimulusUnitsSelector.ItemsSource = stimulusChoices;

            // Because the control is its own DataContext, XAML bindings resolve against its
            // properties and not against an inherited context.
            DataContext = this;
            // Options stays unset while MainAppContext or any object along this path is null.
            SetBinding(OptionsProperty, new Binding(MainAppContextProperty.Name + ".CurrentWorkflow.SelectedCategory.SelectedLayout.ColorspaceOptionsProp.Options") { Source = this });

            // MainAppContext is still null at this point, so the first conversion uses
            // ColorMatchingFunction.None.
            UpdateIlluminate();
        }

        public static readonly DependencyProperty MainAppContextProperty =
            DependencyProperty.Register("MainAppContext", typeof(CalAppContext), typeof(UI_Prefrences),
            new PropertyMetadata(MainAppContextChanged));

        public CalAppContext MainAppContext
        {
            get { return (CalAppContext)GetValue(MainAppContextProperty); }
            set { SetValue(MainAppContextProperty, value); }
        }

        public ColorMatchingFunction SelectedCMF
        {
            get { return (ColorMatchingFunction)GetValue(SelectedCMFProperty); }
            set { SetValue(SelectedCMFProperty, value); }
        }

        private static void MainAppContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            UI_Prefrences uiPref = sender as UI_Prefrences;
            if (uiPref != null)
            {
                // ConfigManager is a plain getter over MainAppContext, so its change must be
                // raised by hand for bindings to read it again.
                uiPref.OnPropertyChanged("ConfigManager");
            }
        }

        public static readonly DependencyProperty SelectedCMFProperty =
            DependencyProperty.Register("SelectedCMF", typeof(ColorMatchingFunction), typeof(UI_Prefrences),
            new PropertyMetadata(CMF_Changed));

        private static void CMF_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var prefs = sender as UI_Prefrences;
            if (prefs != null)
            {
                // Recomputes the white point xy; UpdateIlluminate reads the CMF from the app
                // settings' SPD_ConversionMode, not from this property's value.
                prefs.UpdateIlluminate();
            }
        }

        public ConfigurationManager  ConfigManager
        {
            get
            {
                if (MainAppContext != null)
                {
                    return MainAppContext.ConfigManager;
                }
                else
                {
                    return null;
                }
            }
        }

        public IOptions Options
        {
            get { return (IOptions)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        public static readonly DependencyProperty OptionsProperty =
            DependencyProperty.Register("Options", typeof(IOptions), typeof(UI_Prefrences));

        public PreferencesPanelModes PanelMode
        {
            get
            {
                return this._PanelMode;
            }
            set
            {
                // Raising the event only on a real change keeps bindings from refreshing when the
                // same section is clicked again.
                if (value != this._PanelMode)
                {
                    this._PanelMode = value;
                    OnPropertyChanged("PanelMode");
                }
            }
        }

        private void WorkflowBrowse(object sender, RoutedEventArgs e)
        {
            var context = MainAppContext;
            if (context == null) return;

            string filename;
            // The setting changes only when the prompt returns true, so cancelling keeps the old
            // path.
            if (context.WFLoadSave.PromptLoadWorkflowFileName(out filename))
            {
                context.CurrentAppSettings.UI_Preferences.SpecificWorkflowPath = filename;
            }
        }

        private void ReportBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var context = MainAppContext;
            if (context == null) return;

            string filename;
            if (context.WFLoadSave.PromptLoadReportFileName(out filename))
            {
                context.CurrentAppSettings.UI_Preferences.SpecificReportPath = filename;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void WorkflowBasic_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.PanelMode = PreferencesPanelModes.WorkflowBasic;
        }

        private void WorkflowAdvanced_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.PanelMode = PreferencesPanelModes.WorkflowAdvanced;
        }

        private void AppColor_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.PanelMode = PreferencesPanelModes.AppColor;
        }

        private void AppPrefs_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.PanelMode = PreferencesPanelModes.AppPref;
        }

        private void OpenGamutEditor(object sender, RoutedEventArgs e)
        {
            // The gamut editor opens only when the context is a Window1VM; for any other
            // CalAppContext the click does nothing.
            var appContext = MainAppContext as Window1VM;
            if (appContext != null)
            {
                appContext.ShowGamutTargetEditor();
            }
        }

        private void Read_Y_Offset(object sender, RoutedEventArgs e)
        {
            ReadOffset(true);
        }

        private void Read_XYZ_Offset(object sender, RoutedEventArgs e)
        {
            ReadOffset(false);
        }

        private void ReadOffset(bool isY_Only)
        {
            if (MainAppContext != null)
            {
                MeterCommandTypes cmdType = isY_Only ? MeterCommandTypes.ReadAmbientOffsetLumaOnly : MeterCommandTypes.ReadAmbientOffsetFull;

                // A new temporary context is built on a child of the workflow's colorspace
                // options, with SelectedGrayscaleLevelsProp passed in both property lists. The
                // levels chosen below are set on that context's options.
                var optionParent = MainAppContext.CurrentWorkflow.ColorspaceOptions.GetChildOptions("UI Ambient Read", new List<PropertyInfo>() { BaseOptions.SelectedGrayscaleLevelsProp }
                    , new List<PropertyInfo>() { BaseOptions.SelectedGrayscaleLevelsProp });
                var tmpContext = MainAppContext.TheContextManager.GetNewContext(optionParent);

                // Picks the first available grayscale level set whose PatternMask is true at the
                // BlackLevel entry, so the read uses the black level. If none matches, the
                // context's existing selection is kept.
                var blackPointLevels = tmpContext.Options.AvailableGrayscaleLevels.FirstOrDefault((level) => level.PatternMask[tmpContext.Options.BlackLevel]);
                if (blackPointLevels != null) tmpContext.Options.SelectedGrayscaleLevels = blackPointLevels;
                // The completion callback removes the temporary context, so it lives exactly as
                // long as the queued command.
                ContextIOCommand theCommand = new ContextIOCommand(new MeterCommand(RunType.Sync, cmdType), tmpContext, (x) => MainAppContext.TheContextManager.RemoveContext(tmpContext), null);
                IOManager.Instance.EnqueueSyncCommand(theCommand);
            }
        }

        public double illum_x
        {
            get
            {
                return this._illum_x;
            }
            set
            {
                // Setting the same value again raises no PropertyChanged, so UpdateIlluminate
                // refreshes the display only when the xy value actually moves.
                if (value != this._illum_x)
                {
                    this._illum_x = value;
                    OnPropertyChanged("illum_x");
                }
            }
        }

        public double illum_y
        {
            get
            {
                return this._illum_y;
            }
            set
            {
                if (value != this._illum_y)
                {
                    this._illum_y = value;
                    OnPropertyChanged("illum_y");
                }
            }
        }

        public IlluminatTypes CurrentIlluminate
        {
            get { return _CurrentIlluminate; }
            set
            {
                if (value != _CurrentIlluminate)
                {
                    _CurrentIlluminate = value;
                    OnPropertyChanged("CurrentIlluminate");
                    // The new illuminant is announced before its xy is recomputed, so illum_x and
                    // illum_y raise their own notifications right after.
                    UpdateIlluminate();
                }
            }
        }

        private void UpdateIlluminate()
        {
            Illuminant conversionWhitePoint = Illuminants.GetIlluminant(CurrentIlluminate);
            var curCmf = ColorMatchingFunction.None;

            // Without a MainAppContext the conversion falls back to ColorMatchingFunction.None.
            if (MainAppContext != null)
            {
                curCmf = MainAppContext.CurrentAppSettings.UI_Preferences.UI_OptionsSource.SPD_ConversionMode;
            }

            double illum_x_temp;
            double illum_y_temp;
            // Converts the illuminant's white point to chromaticity xy under the chosen color
            // matching function. Temporaries are used because properties cannot be passed as out
            // arguments.
            Formulas.Illuminant_To_xy(Formulas.GetColorMatchingFunction(curCmf), conversionWhitePoint, out illum_x_temp, out illum_y_temp);
            // Assigning through the properties rather than the fields raises PropertyChanged for
            // each coordinate that changed.
            illum_x = illum_x_temp;
            illum_y = illum_y_temp;
        }

        private void ShowHelp(object sender, RoutedEventArgs e)
        {
            // Each of the four panel modes maps to its own help topic; any other value opens
            // nothing.
            switch (PanelMode)
            {
                case PreferencesPanelModes.WorkflowAdvanced:
                    CalAppContext.RoboHelp.OpenHelpTopic(HelpPaths.PrefsAdvancedTooltip);
                    break;
                case PreferencesPanelModes.AppColor:
                    CalAppContext.RoboHelp.OpenHelpTopic(HelpPaths.PrefsAppColorTooltip);
                    break;
                case PreferencesPanelModes.AppPref:
                    CalAppContext.RoboHelp.OpenHelpTopic(HelpPaths.PrefsAppTooltip);
                    break;
                case PreferencesPanelModes.WorkflowBasic:
                    CalAppContext.RoboHelp.OpenHelpTopic(HelpPaths.PrefsBasicTooltip);
                    break;
            }
        }

        private void ComboBox_Selected(object sender, RoutedEventArgs e)
        {
            // Runs the same recompute as a CurrentIlluminate change, triggered here by a combo box
            // selection.
            this.UpdateIlluminate();
        }
    }
}
