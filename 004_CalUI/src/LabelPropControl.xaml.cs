/*
 * Code-behind for a label property editor; it only loads its XAML and names LabelProperty as the
 * view model type it presents.
 */
using System;
using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for LabelPropControl.xaml
    /// </summary>
    public partial class LabelPropControl : UserControl, IPropertyControl
    {
        public LabelPropControl()
        {
            InitializeComponent();
        }
        public Type ViewModelType
        {
            get { return typeof(CalMAN_Workflow.LabelProperty); }
        }
    }
}
