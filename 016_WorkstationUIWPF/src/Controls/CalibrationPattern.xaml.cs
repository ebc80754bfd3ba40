/*
 * Paints the control's background with the current RGB calibration pattern and repaints it
 * whenever the workstation bootstrapper or its pattern settings raise PropertyChanged. Platform
 * must be assigned before the control loads, because the Loaded handler throws otherwise. Loaded
 * subscribes one handler to both sources and Unloaded removes it from both.
 */
using CalAppPlatform;
using ClientPlatform;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WorkstationUI_WPF.Controls
{
    public partial class CalibrationPattern : UserControl
    {
        public CalibrationPattern()
        {
            InitializeComponent();
            Loaded += CalibrationPatern_Loaded;
            Unloaded += CalibrationPatern_Unloaded;
        }

        public WorkstationUI_Model.WorkstationMainContext Platform { get; set; }

        private void CalibrationPatern_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Platform != null)
            {
                // Must undo both subscriptions made in Loaded. Otherwise the bootstrapper keeps a
                // reference to this control and keeps calling it after unload.
                Platform.WSC_BootStrapper.PropertyChanged -= WSC_BootStrapper_PropertyChanged;
                Platform.WSC_BootStrapper.PatternSettings.PropertyChanged -= WSC_BootStrapper_PropertyChanged;
            }
        }

        private void CalibrationPatern_Loaded(object sender, RoutedEventArgs e)
        {
            if (Platform == null)
            {
                throw new InvalidOperationException("Failed to properly initialize calibration pattern window.");
            }

            Platform.WSC_BootStrapper.PropertyChanged += WSC_BootStrapper_PropertyChanged;
            Platform.WSC_BootStrapper.PatternSettings.PropertyChanged += WSC_BootStrapper_PropertyChanged;
        }

        private void WSC_BootStrapper_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Invoke sets the brush on the UI thread whichever thread raised the event, and blocks
            // until that is done.
            this.Dispatcher.Invoke(() => {
                RGB_SourcePattern rgbval = Platform.WSC_BootStrapper.PatternSettings.CurrentPattern as RGB_SourcePattern;
                if (rgbval != null)
                {
                    // The (byte) casts keep only the low 8 bits in the default unchecked context,
                    // so a level of 256 would paint as 0.
                    SolidColorBrush brush_value = new SolidColorBrush(
                                        Color.FromArgb(255, (byte)rgbval.RedLevel, (byte)rgbval.GreenLevel, (byte)rgbval.BlueLevel));
                    LayoutRoot.Background = brush_value;
                }
                else
                {
                    // Non-RGB patterns leave the previous background in place and only log.
                    AppLogger.WriteDebugMessage(UI_IO_DebugDevice.Console, "Error: Could not get current pattern - pattern was not changed. CalibrationPattern.xaml");
                }
            });

            // Runs after Invoke has returned, so the new background is already assigned when the
            // dispatcher is processed.
            Utility.DoAllDrawEvents(this.Dispatcher);
        }
    }
}
