/*
 * Code-behind for the 3D gamut outline property editor, which reports Gamut_3D_OutlineProperty as
 * its view model type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for Gamut_3D_OutlinePropControl.xaml
    /// </summary>
    public partial class Gamut_3D_OutlinePropControl : UserControl, IPropertyControl
    {
        public Gamut_3D_OutlinePropControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs PromptUserFields only when DataContext is a DataProviderProperty or derives from
        /// it; otherwise the click is ignored.
        /// </summary>
        private void UserField_Click(object sender, RoutedEventArgs e)
        {
            CalMAN_Workflow.DataProviderProperty prop = DataContext as CalMAN_Workflow.DataProviderProperty;
            if (prop != null)
                prop.PromptUserFields();
        }

        public Type ViewModelType
        {
            get { return typeof(CalMAN_Workflow.Gamut_3D_OutlineProperty); }
        }
    }
}
