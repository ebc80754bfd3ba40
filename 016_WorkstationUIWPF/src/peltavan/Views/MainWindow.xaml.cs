using System.Windows;
using System.Windows.Controls;
using WorkstationUI_WPF.peltavan.ViewModels;

namespace WorkstationUI_WPF.peltavan.Views
{
    /// <summary>
    /// The wizard's expert page: presets, their gamut, white point and gamma, and the recommendations
    /// tab. Its DataContext is the MainWindowViewModel the wizard builds for it.
    /// </summary>
    public partial class MainWindow : UserControl
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is MainWindowViewModel viewModel)
            {
                // The rename box opens over the preset name; the second tab works on its own view model.
                viewModel.RenameAdornerTarget = PresetName;
                HelpMeDecide.DataContext = new HelpMeDecideViewModel() { MainViewModel = viewModel };
            }
        }
    }
}
