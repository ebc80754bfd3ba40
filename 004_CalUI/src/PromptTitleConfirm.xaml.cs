/*
 * Lets code holding only an IPromptTitleConfirm set the window's data context and show it modally,
 * getting a Windows Forms DialogResult rather than WPF's nullable bool.
 */
using System.Windows;
using System.Windows.Controls;


using System.Windows.Media.Effects;
using System.Windows.Threading;
using CalMAN_Workflow;
using System.Windows.Markup;
using System.Windows.Shell;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for PromptTitleConfirm.xaml
    /// </summary>
    public partial class PromptTitleConfirm : Window, IPromptTitleConfirm
    {
        object IPromptTitleConfirm.DataContext
        {
            get
            {
                return this.DataContext;
            }
            set
            {
                this.DataContext = value;
            }
        }

        public PromptTitleConfirm()
        {
            InitializeComponent();

            Owner = Application.Current.MainWindow;
        }
        /// <summary>
        /// Overloads Window.Close for use as an event handler; the inner call has no arguments, so
        /// it reaches the base Close rather than recursing.
        /// </summary>
        void Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public new System.Windows.Forms.DialogResult ShowDialog()
        {
            return Util.Convert_WPF_ShowDiaglog(base.ShowDialog());
        }

    }
}
