/*
 * Wraps an infrared learning device obtained from the platform's hardware factory and runs one
 * learn at a time on a BackgroundWorker. BeginLearnDVDCommand waits for the previous learn to
 * finish, stores the command and callback, and returns an event that is set when learning ends.
 * While the device reports progress, SignalStrength and PercentComplete are refreshed and
 * announced through PropertyChanged. On completion a captured Pronto code is written to the
 * command, the callback is posted through CalUISync, and the next learn is allowed to start.
 */
using System;
using System.ComponentModel;
using System.Threading;
using CalAppPlatform;

namespace Valmenex.LorneBex
{
    public class ValmenexUIRT : IDisposable, INotifyPropertyChanged
    {
        private ICalUIRT myUIRT;
        /// <summary>
        /// Set once in CreateUIRT; it stays false if the factory threw or returned null.
        /// </summary>
        bool connected;

        internal ValmenexUIRT()
        {
            // The device is created on its own foreground MTA thread. The constructor blocks until
            // CreateUIRT signals, so myUIRT is set (null if the factory failed) before it returns.
            using (AutoResetEvent waitHandle = new AutoResetEvent(false))
            {
                Thread createUIRTThread = new Thread(new ParameterizedThreadStart(this.CreateUIRT))
                {
                    IsBackground = false
                };
                createUIRTThread.SetApartmentState(ApartmentState.MTA);
                createUIRTThread.Start(waitHandle);
                waitHandle.WaitOne();
            }

            this.learnIRWorker = new BackgroundWorker();
            this.learnIRWorker.WorkerReportsProgress = true;
            this.learnIRWorker.WorkerSupportsCancellation = true;
            this.learnIRWorker.DoWork += new DoWorkEventHandler(this.LearnDVDWork);
            this.learnIRWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.LearnDVDCompleted);
            this.learnIRWorker.ProgressChanged += new ProgressChangedEventHandler(this.LearnDVDProgressChanged);
        }

        private void CreateUIRT(object objWaitHandle)
        {
            try
            {
                this.myUIRT = CalAppPlatform.HardwareFactory.GetUIRT();
                this.connected = this.myUIRT != null;
            }
            catch (Exception)
            {
                // Connected stays false when the factory cannot create the device.
            }
            finally
            {
                ((AutoResetEvent)objWaitHandle).Set();
            }
        }

        public bool Connected
        {
            get { return this.connected; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private ManualResetEvent commandWait;
        private SendOrPostCallback learnCallBack;

        public ManualResetEvent BeginLearnDVDCommand(DVDCommand command, SendOrPostCallback callBack)
        {
            // backgroundLearnWait starts signalled and resets automatically, so the first call
            // passes and later calls block until LearnDVDCompleted sets it again. This serializes
            // learns and keeps RunWorkerAsync from being called while the worker is busy.
            this.backgroundLearnWait.WaitOne();
            this.learnCallBack = callBack;
            // A fresh unsignalled event for each learn lets the caller wait on this learn only.
            this.commandWait = new ManualResetEvent(false);
            this.currentCommand = command;
            // ProgressChanged and RunWorkerCompleted are raised through the SynchronizationContext
            // that is current on the calling thread, or on the thread pool if there is none.
            this.learnIRWorker.RunWorkerAsync();
            return this.commandWait;
        }

        private DVDCommand currentCommand;

        private int signalStrength = 0;

        public int SignalStrength
        {
            get { return this.signalStrength; }
        }

        private int percentComplete = 0;

        public int PercentComplete
        {
            get { return this.percentComplete; }
        }

        private AutoResetEvent backgroundLearnWait = new AutoResetEvent(true);
        BackgroundWorker learnIRWorker;

        private void LearnDVDWork(object sender, DoWorkEventArgs e)
        {
            // If Learn returns false, the work ends as cancelled and the command keeps its old
            // Pronto. If the device was never created, this call throws; the worker reports that
            // as Error, and completion still signals the caller without touching Pronto.
            if (this.myUIRT.Learn())
            {
                // Polls every 50 ms until cancellation is requested or the device's percent
                // reaches 100 or more. ReportProgress passes 0 because the progress handler reads
                // its values from the device directly.
                while (!this.learnIRWorker.CancellationPending && this.myUIRT.LearnPercent < 100)
                {
                    Thread.Sleep(50);
                    this.learnIRWorker.ReportProgress(0);
                }

                if (this.learnIRWorker.CancellationPending)
                {
                    e.Cancel = true;
                }

                // Only a LearnPercent of exactly 999 yields a result. Otherwise Result stays null,
                // and a completion that was not cancelled writes null into Pronto.
                if (this.myUIRT.LearnPercent == 999)
                {
                    e.Result = this.myUIRT.LearnPronto;
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        private void LearnDVDCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result is read only under this guard, because RunWorkerCompletedEventArgs.Result
            // throws when the work was cancelled or failed.
            if (!e.Cancelled && e.Error == null)
            {
                this.currentCommand.Pronto = (string)e.Result;
            }

            // The order matters: the caller's event is released, then the callback is posted with
            // the command, and only then is the next learn allowed. A new BeginLearnDVDCommand
            // therefore cannot replace currentCommand or commandWait before this learn has been
            // handed back.
            this.commandWait.Set();

            CalUISync.Instance.DoPostAsync_(this.learnCallBack, this.currentCommand);

            backgroundLearnWait.Set();
        }

        private void LearnDVDProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.signalStrength = this.myUIRT.LearnSignalStrength;
            this.NotifyPropertyChanged("SignalStrength");
            this.percentComplete = this.myUIRT.LearnPercent;
            this.NotifyPropertyChanged("PercentComplete");
        }

        /// <summary>
        /// Only requests cancellation. The polling loop notices it within about 50 ms, and
        /// completion still sets the event and posts the callback.
        /// </summary>
        public void CancelCurrentLearn()
        {
            if (this.learnIRWorker.IsBusy)
            {
                this.learnIRWorker.CancelAsync();
            }
        }

        #region wrapper

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// The worker and the wait handles are released only on an explicit Dispose. The device is
        /// disposed on both the Dispose and finalizer paths, any exception it raises is swallowed,
        /// and disposedValue makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this.learnIRWorker != null)
                    {
                        this.learnIRWorker.Dispose();
                    }

                    if (this.commandWait != null)
                    {
                        this.commandWait.Dispose();
                    }

                    if (this.backgroundLearnWait != null)
                    {
                        this.backgroundLearnWait.Dispose();
                    }
                }

                try
                {
                    if (this.myUIRT != null)
                    {
                        this.myUIRT.Dispose();
                    }
                }
                catch
                {
                }
            }
            this.disposedValue = true;
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion

        #region Property Changed

        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion
        ~ValmenexUIRT()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
    }
}
