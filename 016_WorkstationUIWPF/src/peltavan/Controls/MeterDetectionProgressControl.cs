/*
 * Shows a WPF templated control's "DetectionInProgress" visual state while the control is visible
 * and "Normal" while it is hidden. Applying the template subscribes to visibility and unload
 * events, and each visibility change picks the state again.
 */
using System.Windows;
using System.Windows.Controls;

namespace WorkstationUI_WPF.peltavan.Controls
{
    [TemplateVisualState(Name = MeterDetectionVisualState, GroupName = "CommonStates")]
    public class MeterDetectionProgressControl : Control
    {
        private const string MeterDetectionVisualState = "DetectionInProgress";

        static MeterDetectionProgressControl()
        {
            // Makes the control look up the theme style keyed by its own type, which supplies its
            // template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MeterDetectionProgressControl), new FrameworkPropertyMetadata(typeof(MeterDetectionProgressControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            IsVisibleChanged += MeterDetectionProgressControl_IsVisibleChanged;
            Unloaded += MeterDetectionProgressControl_Unloaded;
            // Sets the state at once, so a control already visible shows progress without waiting
            // for a change.
            UpdateVisualState();
        }

        private void MeterDetectionProgressControl_Unloaded(object sender, RoutedEventArgs e)
        {
            IsVisibleChanged -= MeterDetectionProgressControl_IsVisibleChanged;
            Unloaded -= MeterDetectionProgressControl_Unloaded;
        }

        private void MeterDetectionProgressControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVisualState();
        }

        private void UpdateVisualState()
        {
            if (IsVisible)
            {
                UpdateVisualState(MeterDetectionVisualState);
            }
            else
            {
                UpdateVisualState("Normal");
            }
        }

        private void UpdateVisualState(string state)
        {
            // Passing true lets the template's transitions animate the change.
            VisualStateManager.GoToState(this, state, true /* useTransitions */);
        }
    }
}
