/*
 * Hands a data provider the app context, a calibration context and the app's active calibration
 * session. All three are captured once in the constructor, and IsInReport reports false for every
 * instance.
 */
using Cal.CalIO;
using System.ComponentModel;
using Cal.CalDB;

namespace CalMAN_Workflow
{
    public class BasicDataFieldProviderSource : IDataProviderPropSource, INotifyPropertyChanged
    {
        public BasicDataFieldProviderSource(CalAppContext appContext, CalContext calData)

        {
            TheAppContext = appContext;
            ChildCalContext = calData;
            // The session is read only here, so a later change of the app's active session is not
            // seen by this object.
            CalibrationSessionInfo = appContext.ActiveCalibrationSession;
        }

        #region IDataProviderPropSource Members

        public CalAppContext TheAppContext { get; private set; }

        public bool IsInReport
        {
            get { return false; }
        }

        public IContextInfo ChildCalContext { get; private set; }

        public TemporaryCalibration CalibrationSessionInfo { get; private set; }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;


        #endregion

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
