/*
 * Wraps a COM infrared device object and exposes learning, learn progress, signal strength, the
 * learned Pronto code and sending a Pronto code. The constructor creates and initializes the
 * device on a dedicated MTA thread and blocks until that thread signals. Connected reports whether
 * initialization returned 1. Dispose, or the finalizer, destroys and releases the device.
 */
using CALMANV5Lib;
using System;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace CalWinCOM
{
    public class CalUIRT_COM : CalAppPlatform.ICalUIRT, INotifyPropertyChanged, IDisposable
    {
        private UIRT myUIRT;
        private bool connected;

        /// <summary>
        /// The caller waits on the event, and CreateUIRT sets it in a finally block, so the
        /// constructor returns whether creation succeeds or throws a COMException.
        /// </summary>
        internal CalUIRT_COM()
        {
            using (AutoResetEvent myWaitHandle = new AutoResetEvent(false))
            {
                Thread thrd = new Thread(CreateUIRT)
                {
                    IsBackground = false
                };
                // The thread is set to MTA before Start, because the apartment state cannot be
                // changed once the thread is running.
                thrd.SetApartmentState(ApartmentState.MTA);
                thrd.Start(myWaitHandle);
                myWaitHandle.WaitOne();
            }
        }

        /// <summary>
        /// Runs on the helper thread. It stores the device and marks it connected only when Create
        /// returns 1.
        /// </summary>
        private void CreateUIRT(object objWaitHandle)
        {
            try
            {
                this.myUIRT = new UIRTClass();
                if (this.myUIRT.Create() == 1)
                {
                    this.connected = true;
                }
            }
            catch (COMException)
            {
                // Connected stays false when the device object cannot be created.
            }
            finally
            {
                ((AutoResetEvent)objWaitHandle).Set();
            }
        }

        public bool Connected
        {
            get
            {
                return this.connected;
            }
        }

        /// <summary>
        /// Returns true only when the device reports 1.
        /// </summary>
        public bool Learn()
        {
            return this.myUIRT.Learn() == 1;
        }

        public int LearnPercent
        {
            get
            {
                return this.myUIRT.LearnPercent;
            }
        }

        public int LearnSignalStrength
        {
            get
            {
                return this.myUIRT.LearnSignal;
            }
        }

        public string LearnPronto
        {
            get
            {
                return this.myUIRT.LearnPronto;
            }
        }

        public void SendPronto(string prontoCode)
        {
            this.myUIRT.Send(prontoCode);
        }

        #region IDisposable Support
        public event PropertyChangedEventHandler PropertyChanged;
        private bool disposedValue;

        /// <summary>
        /// Calls Destroy before FinalReleaseComObject, so the device is shut down while the COM
        /// reference is still valid. Exceptions are swallowed, and the object is marked disposed
        /// anyway.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                try
                {
                    if (this.myUIRT != null)
                    {
                        this.myUIRT.Destroy();
                        Marshal.FinalReleaseComObject(this.myUIRT);
                        this.myUIRT = null;
                    }
                }
                catch { }
            }

            this.disposedValue = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// The finalizer runs the same release path as Dispose, so an undisposed device is still
        /// destroyed when the object is collected.
        /// </summary>
        ~CalUIRT_COM()
        {
            Dispose(false);
        }
        #endregion
    }
}
