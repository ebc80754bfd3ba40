/*
 * Holds one display's place in a physical display wall grid: a 1-based column and row fixed at
 * construction, their 0-based equivalents, and a monitor assignment. The assignment raises
 * PropertyChanged only when a different value is set, so bound views can refresh.
 */
using CalAppPlatform;
using System.Windows;

using System.ComponentModel;
// MathNet
using MathNet.Numerics.LinearAlgebra;
using System.Windows.Forms;

namespace Cal.CalIO
{
    /// <summary>
    /// Display wall segment
    /// It refers to physical positions of the displays in physical world
    /// </summary>
    public class DisplayWallSegment : INotifyPropertyChanged
    {
        /// <summary>
        /// Each access builds a new value carrying -1 and the localized manual-segment label.
        /// </summary>
        public static DisplayControlValue NotSet { get { return new DisplayControlValue(Localizer.LOC("MANUAL_SEGMENT"), -1); } }

        private DisplayControlValue _MonitorID = null;

        public int Col { get; private set; }
        public int Row { get; private set; }
        public int ZeroIndexCol { get; private set; }
        public int ZeroIndexRow { get; private set; }

        /// <summary>
        /// Col and Row are 1-based, so (1, 3) gives ZeroIndexCol 0 and ZeroIndexRow 2.
        /// </summary>
        public DisplayWallSegment(int col, int row) { Col = col; Row = row; ZeroIndexCol = Col - 1; ZeroIndexRow = Row - 1; }

        public DisplayControlValue MonitorID
        {
            get { return _MonitorID; }
            set
            {
                if (value != _MonitorID)
                {
                    _MonitorID = value;
                    OnPropertyChanged("MonitorID");
                }
            }
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means an unsubscribe between the check and the call cannot
            // cause a null invocation.
            PropertyChangedEventHandler eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
