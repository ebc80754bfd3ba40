/*
 * Wraps a single hardware action as a calibration command that can announce its completion.
 * OnCommandComplete first raises CommandComplete for any handlers, then, if a callback was
 * supplied at construction, posts it with its state through the shared UI sync instance. The
 * command also owns a manual-reset wait handle that starts unsignalled and is released by Dispose.
 */
using System;
using System.Threading;

namespace Cal.CalIO
{
	public class DirectHardwareCommand : Cal.CalIO.ICalCommand, IDisposable
	{
		public event EventHandler CommandComplete;

		private IIOHardwareAction myCommandAction;
        private SendOrPostCallback callback;
        private object callbackState;

		public DirectHardwareCommand(IIOHardwareAction commandParts) : this(commandParts, null, null)
        {
		}

		private bool runAsync;
        private ManualResetEvent myWaitHandle = new ManualResetEvent(false);

		/// <summary>
		/// Order position defaults to a single command; the one-argument constructor passes a null
		/// callback, so completion then only raises the event.
		/// </summary>
		public DirectHardwareCommand(IIOHardwareAction commandParts, SendOrPostCallback callback, object callbackState)
        {
            myCommandAction = commandParts;
			IsLastCommand = CalCommandOrderPosition.SingleCommand;
            this.callback = callback;
            this.callbackState = callbackState;
		}

		public IIOHardwareAction CommandAction
		{
			get { return myCommandAction; }
			set { myCommandAction = value; }
		}

		public Cal.CalIO.CalCommandTypes CalCommandType
		{
            get { return CalCommandTypes.DirectHardwareCommand; }
		}

		public ManualResetEvent WaitHandle
		{
            get { return myWaitHandle; }
		}

		public bool RunAsync
		{
			get { return runAsync; }
			set { runAsync = value; }
		}

	    public CalCommandOrderPosition IsLastCommand { get; set; }

		/// <summary>
		/// Handlers run synchronously on the calling thread first; the callback is posted rather
		/// than invoked directly.
		/// </summary>
		public void OnCommandComplete()
		{
			if (CommandComplete != null)
            {
                CommandComplete(this, new EventArgs());
            }
            if (callback != null)
            {
                CalAppPlatform.CalUISync.Instance.DoPostAsync_(callback, callbackState);
            }
		}

		#region IDisposable Support
		private bool disposedValue = false;

		/// <summary>
		/// The wait handle is disposed only on an explicit Dispose call, not from the finalizer,
		/// and disposedValue keeps a second call from disposing it again.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposedValue)
			{
                if (disposing)
				{
					// dispose managed state (managed objects).
					this.myWaitHandle.Dispose();
				}
			}
            this.disposedValue = true;
		}

        public void Dispose()
        {
		    // do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Overrides Object.Finalize
        ~DirectHardwareCommand()
        {
            Dispose(false);
        }
		#endregion


        public bool WasCancled { get; set; }
    }
}
