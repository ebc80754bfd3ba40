/*
 * Exposes three option flags as CheckBoxProperty objects for XAML binding, along with a
 * CurrentDeltaE dependency property whose values are validated before they are stored. By default,
 * dark background and maximized difference are requested and difference numbers are not.
 */
using System;
using System.Windows.Controls;
using System.Windows;

using System.Media;
using CalMAN_Workflow;


namespace CalUI
{
    /// <summary>
    /// Interaction logic for SingleColorComparatorControl.xaml
    /// </summary>
    public partial class SingleColorComparatorControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// WPF runs ValidateDeVal on every value, including the default of 0. A value that fails
        /// the check makes the assignment throw ArgumentException instead of storing it.
        /// </summary>
        public static readonly DependencyProperty CurrentDeltaEProperty =
            DependencyProperty.Register("CurrentDeltaE", typeof(double), typeof(SingleColorComparatorControl),
            new PropertyMetadata(), new ValidateValueCallback(ValidateDeVal));

        #endregion

        #region Properties

        /// <summary>
        /// Each flag is created once per control, and its getter always returns that same instance.
        /// </summary>
        CheckBoxProperty _UseDarkBackground = new CheckBoxProperty(CheckBoxTypes.DARK_BACKGROUND) { IsRequested = true };
        CheckBoxProperty _ShowDifferenceNumbers = new CheckBoxProperty(CheckBoxTypes.SHOW_RGB_DIFFERENCE) { IsRequested = false };
        CheckBoxProperty _MaximizeDifference = new CheckBoxProperty(CheckBoxTypes.MAXAMIZE_VISUAL_DIFFERENCE) { IsRequested = true };

        public CheckBoxProperty UseDarkBackground
        {
            get
            {
                return _UseDarkBackground;
            }
        }

        public CheckBoxProperty ShowDifferenceNumbers
        {
            get
            {
                return _ShowDifferenceNumbers;
            }
        }

        public CheckBoxProperty MaximizeDifference
        {
            get
            {
                return _MaximizeDifference;
            }
        }

        public double CurrentDeltaE
        {
            get
            {
                return (double)GetValue(CurrentDeltaEProperty);
            }
            set
            {
                SetValue(CurrentDeltaEProperty, value);
            }
        }

        #endregion

        #region Constructor

        public SingleColorComparatorControl()
        {
            InitializeComponent();
        }

        #endregion


        /// <summary>
        /// Parses value.ToString() with the current culture. Because the property is typed double,
        /// WPF has already rejected other types by this point; for example, 2.5 becomes "2.5" and
        /// parses, so it is accepted.
        /// </summary>
        public static Boolean ValidateDeVal(object value)
        {
            double theValue = 0;
            return double.TryParse(value.ToString(), out theValue);
        }
    }
}
