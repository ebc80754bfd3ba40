using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Editor of the gamut targets: the white and primary coordinates of its view model's current
    /// gamut, and the quick read that measures them. The context handed to it gets a view model of
    /// its own (released when the data context is replaced); a workflow page's gamut editor window
    /// is the data context itself and holds its own.
    /// </summary>
    public class GamutTargetEditor : UserControl
    {
        private readonly Button quickRead = new Button() { Content = "Quick Gamut", HorizontalAlignment = HorizontalAlignment.Left };

        public GamutTargetEditor()
        {
            UniformGrid coordinates = new UniformGrid() { Columns = 4 };
            foreach (string header in new[] { "", "x", "y", "Yn" })
                coordinates.Children.Add(new TextBlock() { Text = header });
            foreach (string color in new[] { "White", "Red", "Green", "Blue" })
            {
                coordinates.Children.Add(new TextBlock() { Text = color });
                foreach (string value in new[] { "x", "y", "Yn" })
                {
                    TextBlock cell = new TextBlock();
                    cell.SetBinding(TextBlock.TextProperty, new Binding("GamutVM.CurrentGamut." + color + "." + value) { StringFormat = "F4" });
                    coordinates.Children.Add(cell);
                }
            }
            quickRead.Click += QuickRead_Click;
            StackPanel panel = new StackPanel() { Margin = new Thickness(8) };
            panel.Children.Add(coordinates);
            panel.Children.Add(quickRead);
            Content = panel;
            DataContextChanged += (s, e) =>
            {
                GamutTargetDataContext old = e.OldValue as GamutTargetDataContext;
                if (old != null)
                    old.GamutVM.Dispose();
            };
        }

        public ChildWindowBaseVM TheAppContext
        {
            set { DataContext = new GamutTargetDataContext(new GamutTargetEditorVM(value)); }
        }

        private GamutTargetEditorVM GamutVM { get { return DataContext is IGamutTargetDataContext ? (DataContext as IGamutTargetDataContext).GamutVM : null; } }

        /// <summary>
        /// Reads the display's white and primaries into a new quick gamut. The measures are copied
        /// into it on a pool thread, whose property changes the bindings carry to the UI thread;
        /// the button is enabled again once the read's handle is set.
        /// </summary>
        private void QuickRead_Click(object sender, RoutedEventArgs e)
        {
            GamutTargetEditorVM vm = GamutVM;
            if (vm == null)
                return;
            quickRead.IsEnabled = false;
            vm.SetupQuickGamut(false);
            ThreadPool.RegisterWaitForSingleObject(vm.ReadAllGamutData(),
                (state, timedOut) => Dispatcher.BeginInvoke((Action)(() => quickRead.IsEnabled = true)), null, Timeout.Infinite, true);
        }

        private class GamutTargetDataContext : IGamutTargetDataContext
        {
            public GamutTargetEditorVM GamutVM { get; private set; }

            public GamutTargetDataContext(GamutTargetEditorVM vm)
            {
                GamutVM = vm;
            }
        }
    }
}
