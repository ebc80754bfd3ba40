/*
 * Code-behind for the 3D gamut camera property editor; it only loads its XAML and reports
 * Gamut_3D_CameraProperty as the view model type it presents.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for Gamut_3D_CameraPropControl.xaml
    /// </summary>
    public partial class Gamut_3D_CameraPropControl : UserControl, IPropertyControl
    {
        public Gamut_3D_CameraPropControl()
        {
            InitializeComponent();
        }

        public Type ViewModelType
        {
            get { return typeof(CalMAN_Workflow.Gamut_3D_CameraProperty); }
        }
    }
}
