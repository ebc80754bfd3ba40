/*
 * Lets the user pick a specialty pattern from PatternSelector and sends it to the display, either
 * from the button or when the selection changes. Three flags keep selection changes that come from
 * data rather than from the user from sending anything. The first DataContext change is ignored,
 * and each later one marks the next SelectionChanged to be swallowed.
 */
using CalAppPlatform;
using CalMAN_Workflow;
using Cal.CalIO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for SpecialtyPatternControl.xaml
    /// </summary>
    public partial class SpecialtyPatternControl : UserControl
    {
        private bool fromSourceUpdateEvent = false;
        private bool firstBind = true;
        /// <summary>
        /// Starts true, so the first SelectionChanged after construction only clears this flag and
        /// sends nothing.
        /// </summary>
        private bool fromPatternUpdateEvent = true;

        public SpecialtyPatternControl()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.ShowCurrentPattern();
        }

        private void PatternSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.fromSourceUpdateEvent)
            {
                if (this.fromPatternUpdateEvent == false)
                {
                    this.ShowCurrentPattern();
                }
                else
                {
                    this.fromPatternUpdateEvent = false;
                }
            }
            else
            {
                this.fromSourceUpdateEvent = false;
            }
        }

        private void ShowCurrentPattern()
        {
            if (this.PatternSelector.SelectedItem is SpecialtyPattern)
            {
                var pattern = (SpecialtyPattern)this.PatternSelector.SelectedItem;
                var cmd = new PatternSourceSpecialtyCommand(pattern.Command, pattern.Key, pattern.Name, PatternShowTypes.DisplayNow);
                // The pattern is queued with the current IO context of the CalAppContext in
                // DataContext, so this cast assumes the DataContext is of that type.
                IOManager.Instance.EnqueueSyncCommand(new ContextIOCommand(cmd, ((CalAppContext)this.DataContext).CurrentIOContext));
            }
        }

        private void boxWrapper_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.firstBind)
            {
                this.firstBind = false;
                return;
            }
            this.fromSourceUpdateEvent = true;
            this.fromPatternUpdateEvent = true;
        }
    }
}
