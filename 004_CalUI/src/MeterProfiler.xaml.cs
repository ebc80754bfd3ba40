/*
 * A user control for creating and managing meter profiles. Its buttons and fields forward to a
 * MeterProfilerVM held inside the DataContext. Assigning TheAppContext wraps a new view model in a
 * private data-context class. The DataContextChanged handler then moves the ProfileModeChanged
 * subscription to the new view model, disposes the old one if this control created it, and syncs
 * the mode combo box. Dispose detaches and disposes the current view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CalIO = Cal.CalIO;
using CalMAN_Workflow;
using CalAppPlatform;
using CalBinding;
using System.Windows.Input;

namespace CalUI
{
    public partial class MeterProfiler : UserControl, IDisposable
    {
        public MeterProfiler()
        {
            InitializeComponent();
        }

        private CalAppContext _TheAppContext;
        public CalAppContext TheAppContext
        {
            set
            {
                this._TheAppContext = value;
                // Each assignment creates a fresh view model, and the DataContextChanged handler
                // disposes the one it replaces.
                DataContext = new SimpleMeterProfilerDataContext(new MeterProfilerVM(value));
            }
        }

        /// <summary>
        /// This is null whenever DataContext is not an IMeterProfilerDataContext, so the handlers
        /// that use it unchecked require a profiler context to have been set first.
        /// </summary>
        public MeterProfilerVM profilerVM { get { return DataContext is IMeterProfilerDataContext ? (DataContext as IMeterProfilerDataContext).ProfilerVM : null; } }
        
        private void profilerVM_ProfileModeChanged(object sender, ProfileModeChangedEventArgs e)
        {
            // The combo box is updated through the dispatcher, so the handler also works when the
            // event is raised from another thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                ProfileMeterModeCombo.SelectedItem = e.NewMode;
            }));
        }

        public void SetTargetMeter(CalIO.MeterHardwareResponse meter)
        {
            profilerVM.TargetContext.MeterResponse = meter;
        }

        private void AddProfileClick(object sender, RoutedEventArgs e)
        {
            profilerVM.AddProfile();
        }

        private void RemoveProfileClick(object sender, RoutedEventArgs e)
        {
            profilerVM.RemoveProfile();
        }

        private void SinglePassCreationClick(object sender, RoutedEventArgs e)
        {
            profilerVM.SinglePassCreation();
        }

        private void DualPassCreationClick(object sender, RoutedEventArgs e)
        {
            profilerVM.DualPassCreation();
        }

        private void FindMeter_Click(object sender, RoutedEventArgs e)
        {
            if (profilerVM != null)
                profilerVM.TheAppContext.ShowFindMeter();
        }

        private void Target_DarkCal(object sender, RoutedEventArgs e)
        {
            this.profilerVM.Calibrate(profilerVM.TargetContext);
        }

        private void Ref_DarkCal(object sender, RoutedEventArgs e)
        {
            this.profilerVM.Calibrate(profilerVM.ReferenceContext);
        }

        private void RenameProfile(object sender, RoutedEventArgs e)
        {
            profilerVM.IsEditingName = true;
        }

        private void FinishRename(object sender, RoutedEventArgs e)
        {
            profilerVM.IsEditingName = false;
        }

        private void RenamePressedEnter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Clearing focus within this control moves focus out of the name box before the
                // name-editing flag is turned off.
                FocusManager.SetFocusedElement(this, null);
                profilerVM.IsEditingName = false;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (profilerVM != null)
            {
                var profile = profilerVM.CurrentProfile;
                var cbMode = ProfileMeterModeCombo.SelectedItem as CalIO.MeterMode;
                // The handler acts only when the combo differs from the profile's mode. Resetting
                // the selection below fires this handler again, but it then finds the two equal
                // and does nothing.
                if (profile.ModeUsed != cbMode)
                {
                    // If the view model refuses the mode change, the combo box is put back to the
                    // mode the profile still uses.
                    if (!profilerVM.SetProfileMode(cbMode))
                    {
                        ProfileMeterModeCombo.SelectedItem = profile.ModeUsed;
                    }
                }
            }
        }

        #region IDisposable Members

        #region IDisposable Members

        protected bool disposedValue;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Managed cleanup runs only when called from Dispose. The finalizer path only drops the
        /// app context reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this.profilerVM != null)
                    {
                        var profileVM = profilerVM;
                        profileVM.ProfileModeChanged -= profilerVM_ProfileModeChanged;
                        // DataContext is cleared only on the UI thread, because dependency
                        // properties can be changed only there. Clearing it also runs the
                        // DataContextChanged handler for the old context.
                        if (Dispatcher.CheckAccess())
                            DataContext = null;
                        profileVM.Dispose();

                    }
                }
                _TheAppContext = null;
            }
            this.disposedValue = true;
        }

        ~MeterProfiler()
        {
            Dispose(false);
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            FrameworkElement feSource = e.OriginalSource as FrameworkElement;
            // Enter is marked handled and moves focus to the next element, so it acts like Tab in
            // the text boxes that use this handler.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                feSource.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// This handler keeps one ProfileModeChanged subscription, on the current view model only.
        /// </summary>
        private void UserControl_DataContextChanged_1(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var oldValue = e.OldValue as IMeterProfilerDataContext;
            var newValue = e.NewValue as IMeterProfilerDataContext;
            if (oldValue != null)
            {
                oldValue.ProfilerVM.ProfileModeChanged -= new ProfileModeChangedEventHandler(profilerVM_ProfileModeChanged);
            }
            // Only view models wrapped by this control's private context class are disposed here.
            // A view model supplied through another IMeterProfilerDataContext is left to whoever
            // supplied it.
            var data = e.OldValue as SimpleMeterProfilerDataContext;
            if (data != null)
            {
                data.ProfilerVM.Dispose();
            }
            if (newValue != null)
            {
                newValue.ProfilerVM.ProfileModeChanged += new ProfileModeChangedEventHandler(profilerVM_ProfileModeChanged);
                // The combo box starts at the mode of the target meter's current profile.
                ProfileMeterModeCombo.SelectedItem = newValue.ProfilerVM.TargetContext.MeterResponse.Meter.CurrentProfile.ModeUsed;
            }
        }

        /// <summary>
        /// A minimal IMeterProfilerDataContext whose type marks a view model as created by this
        /// control, which is what the disposal check above relies on.
        /// </summary>
        private class SimpleMeterProfilerDataContext : IMeterProfilerDataContext
        {
            public CalMAN_Workflow.MeterProfilerVM ProfilerVM { get; private set; }

            public SimpleMeterProfilerDataContext(CalMAN_Workflow.MeterProfilerVM vm)
            {
                this.ProfilerVM = vm;
            }
        }
    }

}
