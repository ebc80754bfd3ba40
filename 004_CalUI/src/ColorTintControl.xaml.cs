/*
 * A control for the color tint pattern that gives a localized title and holds whatever source
 * pattern is assigned to it. CurrentPattern is a plain stored field, so setting it raises no
 * change notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Cal;
using Cal.CalIO;
using CalAppPlatform;

namespace CalUI
{
    /// <summary>
    /// Interaction logic for ColorTintControl.xaml
    /// </summary>
    public partial class ColorTintControl : UserControl, IPatternControl, INotifyPropertyChanged
    {
        ISourcePattern _CurrentPattern;
        public ColorTintControl()
        {
            InitializeComponent();
        }
        public string PatternTitle
        {
            get
            {
                // The title is fetched from the localizer on every read rather than cached.
                return Localizer.LOC("PATTERN_COLOR_TINT");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }


        #region IPatternControl Members

        public ISourcePattern CurrentPattern
        {
            get
            {
                return this._CurrentPattern;
            }
            set
            {
                this._CurrentPattern = value;
            }
        }

        #endregion
    }
}
