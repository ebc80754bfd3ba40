/*
 * Holds a Surveyor supplied through UDP_Surveyor and starts a survey when SearchForClients fires.
 * The constructor sets mainDockPanel's DataContext to the control itself, so bindings inside the
 * panel resolve against the control's own properties, such as UDP_Surveyor.
 */
using System.Windows;
using System.Windows.Controls;
using UDP_Discovery;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for UDP_DiscoveryControl.xaml
    /// </summary>
    public partial class UDP_DiscoveryControl : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty UDP_SurveyorProperty =
            DependencyProperty.Register("UDP_Surveyor", typeof(Surveyor), typeof(UDP_DiscoveryControl),
            new PropertyMetadata( new PropertyChangedCallback(Update_UDP_Surveyor))); 

        public Surveyor UDP_Surveyor
        {
            get { return (Surveyor)GetValue(UDP_SurveyorProperty); }
            set { SetValue(UDP_SurveyorProperty, value); }
        }

        public static void Update_UDP_Surveyor(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Surveyor oldSurveyor = e.OldValue as Surveyor;
            Surveyor newSurveyor = e.NewValue as Surveyor;


        }


        #endregion

        public UDP_DiscoveryControl()
        {
            InitializeComponent();
            // This must run after InitializeComponent, because mainDockPanel exists only once the
            // XAML has been loaded.
            this.mainDockPanel.DataContext = this;
        }

        /// <summary>
        /// Does nothing until a surveyor has been assigned.
        /// </summary>
        private void SearchForClients(object sender, RoutedEventArgs e)
        {
            if (UDP_Surveyor != null)
            {
                UDP_Surveyor.StartSurvey();
            }
        }



    }
}
