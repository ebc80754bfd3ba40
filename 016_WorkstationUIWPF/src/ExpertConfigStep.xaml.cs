using ClientPlatform;
using System.ComponentModel;
using System.Linq;
using WorkstationUI_Model;
using System.Windows.Controls;


namespace WorkstationUI_WPF
{
    public partial class ExpertConfigStep : UserControl
    {
        // Store off the VM to avoid converting the DataContext object many times.
        private CalibrateWizardWindowVM currentVM = null;
        private RenamePresetWindow RenameWindow;
        private WizardSteps LastStepOnLoad;

        /// <summary>
        /// Two DataContextChanged handlers end up attached: UserControl_DataContextChanged from the
        /// XAML attribute and ExpertConfigStep_DataContextChanged here.
        /// UserControl_DataContextChanged reads the view models from the event arguments, so it
        /// does not depend on the order in which the two handlers run.
        /// </summary>
        public ExpertConfigStep()
        {
            InitializeComponent();
            this.IsVisibleChanged += ExpertConfigStep_IsVisibleChanged;
            this.DataContextChanged += ExpertConfigStep_DataContextChanged;
        }

        private void ExpertConfigStep_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Invoke runs synchronously, so currentVM is set before this handler returns.
            this.Dispatcher.Invoke(() =>
            {
                currentVM = this.DataContext as CalibrateWizardWindowVM;
            });
        }

        private void ExpertConfigStep_IsVisibleChanged(object sender,
            System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The drop-down is not rebuilt when coming back from Step5, so the list keeps what it
            // showed before calibration.
            if (this.Visibility == System.Windows.Visibility.Visible)
            {
                CalibrateWizardWindowVM Vm = currentVM;
                if (Vm != null && Vm.LastStep != WizardSteps.Step5)
                {
                    // Not Sure what had to happen to cause this.
                    // maybe we were in calibration
                    UpdateDropDown();
                    LastStepOnLoad = Vm.LastStep;
                }
            }
            else
            {
                // Close the name window we moved away.
                CloseRenameWindow();
            }
        }
        /// <summary>
        /// Closes the rename window
        /// </summary>
        public void CloseRenameWindow()
        {
            // RenameWindow is only non-null while its dialog is open inside RenamePreset, because
            // ShowDialog blocks until the dialog closes.
            if (RenameWindow != null)
            {
                RenameWindow.ForceClose();
            }
        }

        /// <summary>
        /// Updates the Drop down IO Model with new values
        /// </summary>
        private void UpdateDropDown()
        {
            // the IO Only needs the IMonitorProfileDBStore For information
            var model = new System.Collections.Generic.List<ObservableKeyValuePair<IMonitorProfileDBStore, string>>();
            CalibrateWizardWindowVM Vm = currentVM; // We also need the vm but VM does not contain the current IO set
            // The current IO is in the Targets, lets set the name 
            //  (Targets can be saved and might have been renamed by the user, its IMonitorProfileDBStore will be unmodified)
            ObservableKeyValuePair<IMonitorProfileDBStore, string> NullableKeyValuePair = null;

            if (Vm != null)
            {
                // There is one entry per profile of the current monitor. The selected profile
                // shows Targets.Name, because a rename is stored in the target and not in the
                // profile.
                foreach (IMonitorProfileDBStore profile in Vm.MonObserver.CurrentMonitor.Profiles)
                {
                    // == on an interface type compares references, so this matches only the same
                    // profile object.
                    bool isSelected = (profile == Vm.SelectedProfile);
                    string name = isSelected ? Vm.Targets.Name : profile.Name;
                    ObservableKeyValuePair<IMonitorProfileDBStore, string> ObservableKeyValue
                        = new ObservableKeyValuePair<IMonitorProfileDBStore, string>(profile, name);

                    if (isSelected)
                    {   // retain the T0 value to select later
                        NullableKeyValuePair = ObservableKeyValue;
                    }
                    model.Add(ObservableKeyValue);
                }
            }
            // Update the profileCB with new ItemsSource text field
            // Ensure the ComboBox's "DisplayMemberPath" property is binded to ObservableKeyValuePair's "Value" property
            // https://msdn.microsoft.com/en-us/library/system.windows.controls.itemscontrol.displaymemberpath.aspx
            profileCB.ItemsSource = model;
            // Stays null when no profile is selected or there is no view model, which leaves the
            // ComboBox with no selection.
            profileCB.SelectedItem = NullableKeyValuePair;
        }
        /// <summary>
        /// Clicks the (re)name preset button
        /// </summary>
        private void RenamePreset(object sender, System.Windows.RoutedEventArgs e)
        {
            CalibrateWizardWindowVM Vm = currentVM;
            if (Vm != null)
            {
                // A new dialog is created on every click. The field keeps it so CloseRenameWindow
                // can close it when this step is hidden.
                RenameWindow = new RenamePresetWindow();
                System.Windows.Window window = System.Windows.Window.GetWindow(this);
                if (window != null)
                {
                    // The owner is set only when the control is hosted in a window.
                    RenameWindow.Owner = window;
                }
                RenameWindow.PresetName = Vm.Targets.Name;
                System.Nullable<bool> result = RenameWindow.ShowDialog();
                // ShowDialog returns false or null on cancel, and then the name is left unchanged.
                if (result == true)
                {
                    // Update the name
                    // Because multiple calibrations can share the same profile
                    // inorder to maintain different intents we can not store the name in the profile
                    // so we save it in the target, but then we have to update the drop down too.
                    Vm.Targets.Name = RenameWindow.PresetName;

                    ((System.Collections.Generic.List<ObservableKeyValuePair<IMonitorProfileDBStore, string>>)profileCB.ItemsSource)
                        .First((kvp) =>
                            {
                                // First throws if the selected profile is not in the list. The
                                // list must therefore have been built while the same profile was
                                // selected.
                                return kvp.Key == Vm.SelectedProfile;
                            }).Value = Vm.Targets.Name;
                }
                // Cleared whether or not the user confirmed, so CloseRenameWindow never acts on a
                // closed dialog.
                RenameWindow = null;
            }
        }
        
        /// <summary>
        /// Clicks calibrate (move to step 5)
        /// </summary>
        private void CalibrateClick(object sender, System.Windows.RoutedEventArgs e)
        {
            CalibrateWizardWindowVM Vm = currentVM;
            if (Vm != null)
            {
                //Ensure a valid Target
                if (Vm.Targets != null && Validators.ValidateTargets(Vm.Targets))
                {
                    // Reached only with non-null targets that pass validation. Otherwise the click
                    // does nothing.
                    Vm.CurrentStep = WizardSteps.Step5;
                }
            }
        }
  
        /// <summary>
        /// Clicks the wizard button (move to wizard)
        /// </summary>
        private void WizardClick(object sender, System.Windows.RoutedEventArgs e)
        {
            CalibrateWizardWindowVM Vm = currentVM;
            if (Vm != null)
            {
                // Clears the expert preference so that WizardMonitorSelect routes to Step0 next
                // time.
                Vm.AppSettings.UseExpert = false;
                Vm.CurrentStep = WizardSteps.Step0;
            }
        }

        /// <summary>
        /// Handles the DataContextChanged event of the ExpertConfigStep control.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CalibrateWizardWindowVM OldVm = e.OldValue as CalibrateWizardWindowVM;
            if (OldVm != null)
            {
                OldVm.PropertyChanged -= Vm_PropertyChanged;
            }
            CalibrateWizardWindowVM Vm = e.NewValue as CalibrateWizardWindowVM;
            if (Vm != null)
            {
                // This handler is subscribed again every time the data context changes.
                Vm.PropertyChanged += Vm_PropertyChanged;
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the VM control.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new Targets object can carry a different preset name, so the list is rebuilt to
            // show it.
            if (e.PropertyName == "Targets")
            {
                UpdateDropDown();
            }
        }
    }
}
