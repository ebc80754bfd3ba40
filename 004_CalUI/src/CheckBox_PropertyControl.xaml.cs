/*
 * Code-behind for a property editor view that only loads its XAML and reports CheckBoxProperty as
 * the view model type it presents.
 */
using System;
using System.Windows.Controls;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for CheckBox_PropertyControl.xaml
    /// </summary>
    public partial class CB_PropertyControl : UserControl, IPropertyControl
    {
        public CB_PropertyControl()
        {
            InitializeComponent();
        }
        public Type ViewModelType
        {
            get { return typeof(CalMAN_Workflow.CheckBoxProperty); }
        }
    }
}
